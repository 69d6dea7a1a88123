// Stand-in: the command handling of the module (device). One protocol (Wi-Fi, BLE, Zigbee, Linux ...) is one
// file with a class deriving from ModuleProtocol; the stand-in finds it by Name (command-line option --protocol).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrebex.Model;
using Calrebex.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs
{
    public abstract class ModuleProtocol
    {
        /// <summary>选择协议的名字 (--protocol)</summary>
        public abstract string Name { get; }

        /// <summary>本协议的帧头; 收到的字节按它找帧</summary>
        public virtual byte[] Header => new byte[] { 0x55, 0xAA };

        /// <summary>
        /// 答复一帧: 返回要发回的帧 (没有答复时为空)。frame 是按 BasicFrame 解出的帧;
        /// 扩展帧 (ProtocolType + SubCMD) 用 AsEx 取。调用时 state 已加锁。
        /// </summary>
        public abstract IEnumerable<BasicFrame> Answer(BasicFrame frame, DeviceState state);

        public static ModuleProtocol Create(string name)
        {
            var type = typeof(ModuleProtocol).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(ModuleProtocol).IsAssignableFrom(t))
                .FirstOrDefault(t => string.Equals(((ModuleProtocol)Activator.CreateInstance(t)).Name, name, StringComparison.OrdinalIgnoreCase));
            if (type == null) throw new ArgumentException("unknown protocol: " + name);
            return (ModuleProtocol)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 同一帧按扩展帧 (BasicFrameEx) 重新解析
        /// </summary>
        protected static BasicFrameEx AsEx(BasicFrame frame)
        {
            var bytes = frame.ConvertFrameToBytes().ToArray();
            CommunicationHelper.ExtractFrame(bytes, new BasicFrameEx { Header = frame.Header }, out BasicFrameEx ex, out _);
            return ex;
        }

        /// <summary>
        /// 答复帧: 帧头、版本、指令 (扩展帧还有协议类型和子指令) 与请求相同, 数据为 data
        /// </summary>
        protected static BasicFrame Reply(BasicFrame request, byte[] data)
        {
            data = data ?? new byte[0];
            if (request is BasicFrameEx ex)
            {
                return new BasicFrameEx
                {
                    Header = ex.Header, Version = ex.Version, CMD = ex.CMD,
                    DataLength = CommunicationHelper.CalculateLength(data.Length + 3, 2),
                    ProtocolType = ex.ProtocolType, SubCMD = ex.SubCMD, Data = data
                };
            }
            return new BasicFrame
            {
                Header = request.Header, Version = request.Version, CMD = request.CMD,
                DataLength = CommunicationHelper.CalculateLength(data.Length, 2), Data = data
            };
        }

        /// <summary>
        /// 答复帧, 数据为 body 的 UTF-8 JSON
        /// </summary>
        protected static BasicFrame ReplyJson(BasicFrame request, object body)
        {
            return Reply(request, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
        }

        /// <summary>
        /// 请求数据按 JSON 对象读; 没有数据或不是 JSON 对象时为空对象
        /// </summary>
        protected static JObject Json(BasicFrame frame)
        {
            try
            {
                return JToken.Parse(Text(frame)) as JObject ?? new JObject();
            }
            catch (JsonException)
            {
                return new JObject();
            }
        }

        protected static string Text(BasicFrame frame)
        {
            return frame.Data == null ? "" : Encoding.UTF8.GetString(frame.Data);
        }
    }
}
