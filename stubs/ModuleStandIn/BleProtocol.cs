// Stand-in: a BLE module's serial protocol (Header 66 AA; ProtocolType 03 in the 0xF0 frames), answering every
// command BleComServer sends in the BLE authorization and second-check flows from DeviceState.
// AnswerFrame takes one BLE frame and returns its reply, so a pass-through (dongle) handler can hand it the inner
// frames it unwraps. The command bytes are BleComServer's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Calrebex.Model;
using Calrebex.Util;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs
{
    public class BleProtocol : ModuleProtocol
    {
        public override string Name => "ble";

        public override byte[] Header => new byte[] { 0x66, 0xAA };

        /// <summary>分包传输 (0x0C 开始 .. 0x0D 结束) 中的文件及已收到的包数</summary>
        private DeviceFile transfer;
        private int transferPackages;
        private int transferReceived;

        /// <summary>通用读写 (0x12) 的分区写: 按键名, 开始时报的长度和已收到的内容</summary>
        private readonly Dictionary<string, KeyValuePair<int, StringBuilder>> partitions = new Dictionary<string, KeyValuePair<int, StringBuilder>>();

        public override IEnumerable<BasicFrame> Answer(BasicFrame frame, DeviceState state)
        {
            var reply = AnswerFrame(frame, state);
            if (reply != null) yield return reply;
        }

        /// <summary>
        /// 答复一帧 BLE 帧; 不认识的指令为 null
        /// </summary>
        public virtual BasicFrame AnswerFrame(BasicFrame frame, DeviceState state)
        {
            var req = Json(frame);
            byte[] capability = (state.Settings.Capability ?? "").ConvertHexStringToByte();
            switch (frame.CMD[0])
            {
                case 0x00: // 进入测试模式: 能力字节 (第 1 字节: pid/国家码/证书..., 第 2 字节: 蓝牙 MAC, 认证签名)
                    return Reply(frame, capability);
                case 0x03: // 写授权配置; 需写蓝牙 MAC 的固件没有 bt_mac 时拒绝
                    bool needBtMac = capability.Length >= 2 && (capability[1] & 0x01) == 0x01;
                    bool complete = req["auzkey"] != null && req["uuid"] != null && req["mac"] != null && (!needBtMac || req["bt_mac"] != null);
                    if (complete)
                    {
                        state.Config = req;
                    }
                    return ReplyJson(frame, new { ret = complete });
                case 0x04: // 读授权配置 (应答字段名 auzKey)
                    var config = (JObject)state.Settings.Config.DeepClone();
                    config.Merge(state.Config);
                    config["auzKey"] = config["auzkey"];
                    config.Remove("auzkey");
                    config["mac"] = config["mac"] ?? state.Mac;
                    config["ret"] = true;
                    return ReplyJson(frame, config);
                case 0x05: // 复位: 未结束的传输作废
                    transfer = null;
                    partitions.Clear();
                    return ReplyJson(frame, new { ret = true });
                case 0x06: // 固件指纹
                    return ReplyJson(frame, new { ret = true, firmName = state.Settings.FirmName, firmVer = state.Settings.FirmVer });
                case 0x07: // 写 HID
                    state.Store["hid"] = (string)req["hid"];
                    return ReplyJson(frame, new { ret = !string.IsNullOrEmpty(state.Store["hid"]) });
                case 0x09: // 配置文件: 分包传输中的一包, 或不分包时整个文件
                    if (transfer == null)
                    {
                        var data = frame.Data ?? new byte[0];
                        state.Files["config"] = new DeviceFile { Type = "config", Length = data.Length, Crc32 = DeviceState.Crc32(data).ToString(), Data = data, Checked = true };
                        return ReplyJson(frame, new { ret = data.Length > 0 });
                    }
                    return ReplyJson(frame, new { ret = Package("config", frame.Data) });
                case 0x10: // Homekit 数据: 分包传输中的一包
                    return ReplyJson(frame, new { ret = Package("homekit", frame.Data) });
                case 0x0C: // 分包传输开始 {cmd, packageNum, crc32}
                    string name = (string)req["cmd"] == "9" ? "config" : (string)req["cmd"] == "10" ? "homekit" : (string)req["cmd"];
                    transfer = new DeviceFile { Type = name, Crc32 = (string)req["crc32"] };
                    transferPackages = (int?)req["packageNum"] ?? 0;
                    transferReceived = 0;
                    state.Files[name] = transfer;
                    return ReplyJson(frame, new { ret = name != null && transferPackages > 0 });
                case 0x0D: // 分包传输结束: 包数和 CRC 与开始时报的相同
                    bool ok = transfer != null && transferReceived == transferPackages && DeviceState.CrcMatches(transfer.Crc32, DeviceState.Crc32(transfer.Data));
                    if (ok)
                    {
                        transfer.Length = transfer.Data.Length;
                        transfer.Checked = true;
                        if (transfer.Type == "homekit") state.Store["homekit"] = Encoding.UTF8.GetString(transfer.Data);
                    }
                    transfer = null;
                    return ReplyJson(frame, new { ret = ok });
                case 0x0E: // 写国家码
                    state.CountryCode = (string)req["country"];
                    return ReplyJson(frame, new { ret = !string.IsNullOrEmpty(state.CountryCode) });
                case 0x0F: // 读国家码
                    return ReplyJson(frame, new { ret = state.CountryCode != null, country = state.CountryCode });
                case 0x11: // 读 Homekit 数据
                    bool has = state.Store.TryGetValue("homekit", out string homekitText);
                    var homekit = has ? JObject.Parse(homekitText) : new JObject();
                    homekit["ret"] = has;
                    return ReplyJson(frame, homekit);
                case 0x12: // 通用读写 {type, key, value ...}
                    return ReplyJson(frame, Universal(state, req));
                case 0x17: // 认证签名 r|s|x|y
                    state.Store["certifiedSign"] = frame.Data.ConvertByteToHexString();
                    return ReplyJson(frame, new { ret = frame.Data != null && frame.Data.Length > 0 });
                case 0xF0:
                    var ex = AsEx(frame);
                    if (ex != null && ex.SubCMD.ConvertByteToHexString() == "001c") // 通用数据读 {testItem, type}
                    {
                        var item = Json(ex);
                        string value = GeneralData(state, (string)item["testItem"]);
                        return ReplyJson(ex, new { ret = value != null, testItem = (string)item["testItem"], type = (string)item["type"], value });
                    }
                    return null;
            }
            return null;
        }

        /// <summary>
        /// 分包传输的一包: 前两字节为包序号 (高位在前), 须按序到达
        /// </summary>
        private bool Package(string name, byte[] data)
        {
            if (transfer == null || transfer.Type != name || data == null || data.Length < 2) return false;
            int index = data[0] * 256 + data[1];
            if (index != transferReceived || index >= transferPackages) return false;
            transfer.Data = transfer.Data.Concat(data.Skip(2)).ToArray();
            transferReceived++;
            return true;
        }

        /// <summary>
        /// 通用数据读: read_signhash 是模组按写入的 uuid、MAC 和 authkey 算出的 SHA-256
        /// </summary>
        private static string GeneralData(DeviceState state, string testItem)
        {
            if (testItem == "read_signhash")
            {
                if (state.Uuid == null) return null;
                using (var sha = SHA256.Create())
                {
                    return sha.ComputeHash(Encoding.UTF8.GetBytes(state.Uuid + (string)state.Config["mac"] + state.AuthKey)).ConvertByteToHexString();
                }
            }
            return state.Store.TryGetValue("production:" + testItem, out string value) ? value : null;
        }

        /// <summary>
        /// 键值存储, type: 0 写, 1 分区写开始 (size 或 value 为总长), 2 分区数据 (offset), 3 分区写结束 (校验长度和 crc32), 4 读, 5 读 CRC32
        /// </summary>
        private JObject Universal(DeviceState state, JObject req)
        {
            string key = (string)req["key"];
            int type = (int?)req["type"] ?? -1;
            var rsp = new JObject { ["key"] = key, ["type"] = type };
            bool ret = !string.IsNullOrEmpty(key);
            if (ret)
            {
                switch (type)
                {
                    case 0:
                        state.Store[key] = (string)req["value"] ?? "";
                        break;
                    case 1:
                        int size = (int?)req["size"] ?? (int?)req["value"] ?? -1;
                        ret = size >= 0;
                        if (ret) partitions[key] = new KeyValuePair<int, StringBuilder>(size, new StringBuilder());
                        break;
                    case 2:
                        ret = partitions.TryGetValue(key, out var part) && part.Value.Length == ((int?)req["offset"] ?? -1)
                            && part.Value.Length + ((string)req["value"] ?? "").Length <= part.Key;
                        if (ret) part.Value.Append((string)req["value"]);
                        break;
                    case 3:
                        ret = partitions.TryGetValue(key, out var whole) && whole.Value.Length == whole.Key
                            && DeviceState.Crc32(whole.Value.ToString()) == ((int?)req["crc32"] ?? 0);
                        if (ret) state.Store[key] = whole.Value.ToString();
                        partitions.Remove(key);
                        break;
                    case 4:
                        ret = state.Store.TryGetValue(key, out string value);
                        rsp["value"] = value;
                        break;
                    case 5:
                        ret = state.Store.TryGetValue(key, out string stored);
                        rsp["crc32"] = ret ? DeviceState.Crc32(stored) : 0;
                        break;
                    default:
                        ret = false;
                        break;
                }
            }
            rsp["ret"] = ret;
            if (!ret)
            {
                rsp["errCode"] = "1";
                rsp["errMsg"] = "no data for " + key;
            }
            return rsp;
        }
    }
}
