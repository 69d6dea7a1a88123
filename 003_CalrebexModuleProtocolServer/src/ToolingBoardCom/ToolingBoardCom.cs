/*
 * Drives a tooling board over a 9600-baud serial port using binary frames. Each frame holds a
 * header, one version byte, a two-byte command, a two-byte length, an optional payload and an
 * 8-bit additive checksum. The public operations build a payload and call SendData. SendData wraps
 * the payload in a request frame, passes it with an expected-reply template to the inherited
 * FrameHandler, and reports success only when a reply frame comes back. HexstrBuild and
 * ConvertToData turn frames into hex text for optional logging.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Calrebex.Util;
using Calrebex.Module.ProtocolServer.Log;

namespace Calrebex.Module.ProtocolServer.ToolingBoardCom
{
    class ToolingBoardBaseCommand : Calrebex.Model.BasicFrame
    {
        /// <summary>
        /// 指令类型
        /// </summary>
        [FrameFormat(FieldIndex = 2, Length = 2)]
        public byte[] CMD { get; set; }

        /// <summary>
        /// 8位校验和
        /// </summary>
        protected override byte[] CalculCheck()
        {
            // Sums every byte of header, version, command, length and payload, then keeps the low
            // byte. Example: 0x77 + 0xAA + 0 + 0x00 + 0x02 + 0 + 0 = 291, and 291 % 256 gives the
            // checksum 0x23 for an empty PowerOnOrOff frame.
            int check = Header[0] + Header[1] + Version[0] + CMD[0] + CMD[1] +
                 DataLength[0] + DataLength[1];
            if (Data != null)
            {
                foreach (byte tmp in Data)
                {
                    check += tmp;
                }
            }
            return new byte[] { (byte)(check % 256) };
        }
    }
    /// <summary>
    /// Each value is written into the two-byte CMD field, high byte first, so 0x12 goes out as 00
    /// 12.
    /// </summary>
    enum ToolingBoardCommandType
    {
        PowerOnOrOff = 2,

        GetToolingBoardGpioState = 0x12
    }

    public enum PowerType
    {
        Off = 0,

        On = 1
    }
    public class ToolingBoardComServer : ComServerBase
    {
        public ToolingBoardComServer() : base()
        {
            // Every request frame and every expected-reply template copies this header and version
            // byte from the server.
            Header = new byte[] { 0x77, 0xAA };
            Version = new byte[] { 0x00 };
        }

        /// <summary>
        /// 根据指定的串口号创建指定客户端
        /// </summary>
        public static ToolingBoardComServer Create(string portName)
        {
            CommunicationServerBuilder communicationServerBuilder = new CommunicationServerBuilder();
            Calrebex.Model.ComPortParas comPortParas = new Calrebex.Model.ComPortParas()
            {
                PortName = portName,
                BaudRate = 9600
            };
            return communicationServerBuilder.UseSerialPort(comPortParas).Build<ToolingBoardComServer>();
        }

        /// <summary>
        /// 使用指定连接的ICommunicationServer对象，创建的指定的COMServer对象
        /// </summary>
        public static ToolingBoardComServer Create(ICommunicationServer communicationServer)
        {
            CommunicationServerBuilder communicationServerBuilder = new CommunicationServerBuilder();
            Calrebex.Model.ComPortParas comPortParas = communicationServer.ConnectEntity.GetParas() as Calrebex.Model.ComPortParas;
            // The connection's parameters must be ComPortParas. This changes the baud rate on that
            // same parameter object before a new server is built from it.
            comPortParas.BaudRate = 9600;
            return communicationServerBuilder.UseSerialPort(comPortParas).Build<ToolingBoardComServer>();
        }

        public bool GetToolingBoardGpioState(out int gpioAcupoints)
        {
            // The value stays -1 whenever the exchange fails.
            gpioAcupoints = -1;
            if (SendData<object>(ToolingBoardCommandType.GetToolingBoardGpioState, null, out ToolingBoardBaseCommand rsp))
            {
                // Reads the first two reply payload bytes as a big-endian value, so Data {0x01,
                // 0x02} gives 258. The reply must carry at least two data bytes.
                gpioAcupoints = (rsp.Data[0] << 8) + rsp.Data[1];
                return true;
            }
            else
                return false;
        }

        public bool PowerOnOrOff(PowerType powerType)
        {
            JObject st = new JObject();
            // The payload is serialized by SendData as the UTF-8 JSON text {"poweron":true} or
            // {"poweron":false}.
            st["poweron"] = (powerType == PowerType.On);
            return SendData(ToolingBoardCommandType.PowerOnOrOff, st, out ToolingBoardBaseCommand rsp); ;
        }

        private bool SendData<TReq>(ToolingBoardCommandType cmd, TReq req, out ToolingBoardBaseCommand rsp, int receiveRetryTimes = 3, int retryInterval = 1000)
        {
            try
            {
                rsp = null;
                byte[] reqData = null;
                // A single byte is sent as a one-byte payload and a byte array is sent as given.
                // Any other non-null request goes out as UTF-8 JSON, and null sends no payload.
                if (typeof(TReq) == typeof(byte))
                {
                    reqData = new byte[1] { (byte)(object)req };
                }
                else if (typeof(TReq) == typeof(byte[]))
                {
                    reqData = req as byte[];
                }
                else
                {
                    reqData = req == null ? null : System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(req));
                }

                ToolingBoardBaseCommand actReq = new ToolingBoardBaseCommand
                {
                    Header = this.Header,
                    Version = this.Version,
                    CMD = new byte[] { (byte)((int)cmd >> 8), (byte)((int)cmd & 0x00FF) },
                    DataLength = reqData == null ? new byte[2] : CommunicationHelper.CalculateLength(reqData.Length, 2),
                    Data = reqData,
                };

                ToolingBoardBaseCommand expectRsp = new ToolingBoardBaseCommand
                {
                    Header = this.Header,
                    Version = this.Version,
                    CMD = new byte[] { (byte)((int)cmd >> 8), (byte)((int)cmd & 0x00FF) },
                };

                // The reply template shares this request's header, version and command. A null rsp
                // after this call counts as failure.
                FrameHandler.SendWaitFrame<ToolingBoardBaseCommand, ToolingBoardBaseCommand>(actReq, expectRsp, out rsp, 1, receiveRetryTimes, retryInterval);
                // The sent frame is logged only when logoutput is set, and only after the
                // exchange. The received frame is logged only if a reply exists.
                if (logoutput)
                {
                    Log.Log.SaveInfo("Send->:" + HexstrBuild(actReq));
                }

                if (rsp == null)
                    return false;
                if (logoutput)
                {
                    Log.Log.SaveInfo("recv->:" + HexstrBuild(rsp));
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Log.Error("ToolingBoardComServer.SendData error ", ex);
                // Errors are logged and then rethrown wrapped, so callers get an exception here
                // rather than a false result.
                throw new Exception("", ex);
            }
        }
        protected string HexstrBuild<T>(T frame) where T : new()
        {
            var str = "";
            // If conversion fails, the result is an empty string rather than an exception.
            if (this.ConvertToData(frame, out var data))
            {
                foreach (var t in data)
                {
                    str += t.ToString("X2") + " ";
                }
            }
            return str;
        }

        private bool ConvertToData<T>(T frame, out byte[] packet) where T : new()
        {
            try
            {
                List<byte> bFrame = new List<byte>();
                // Properties are appended in the order SortFrameProp returns. Null properties,
                // such as an absent Data, contribute no bytes.
                var propList = CommunicationHelper.SortFrameProp(typeof(T));
                propList.ForEach(prop =>
                {
                    object propValue = prop.GetValue(frame, null);
                    if (propValue == null)
                    {
                        return;
                    }

                    if (propValue is byte[] values)
                    {
                        bFrame.AddRange(values);
                    }
                    else
                    {
                        // Any non-byte[] frame property aborts the conversion, and the catch below
                        // turns that into a false result with a null packet.
                        var msg = "该类含有无效的属性，所有属性是byte[]类型";
                        throw new Exception(msg);
                    }
                });
                packet = bFrame.ToArray();
                return true;
            }
            catch
            {
                packet = null;
                return false;
            }
        }
    }
}
