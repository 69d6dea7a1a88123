// Stand-in: a Wi-Fi / Thread / NB module's serial protocol (Header 55 AA, ProtocolType 01; 06 for Thread's
// MAC commands), answering every command WiFiComServer sends in the Wi-Fi and Thread flows from DeviceState.
// The command bytes follow WiFiComServer's table (no document fixes them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrebex.Model;
using Calrebex.Util;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs
{
    public class WifiProtocol : ModuleProtocol
    {
        public override string Name => "wifi";

        /// <summary>正在传的产测文件</summary>
        private string currentFile;

        public override IEnumerable<BasicFrame> Answer(BasicFrame frame, DeviceState state)
        {
            var req = Json(frame);
            switch (frame.CMD[0])
            {
                case 0x00: // 进入测试模式: 能力字节
                    yield return Reply(frame, state.Settings.Capability.ConvertHexStringToByte());
                    break;
                case 0x01: // 读 MAC 和 muid
                    yield return ReplyJson(frame, new { ret = true, mac = state.Mac, muid = state.Settings.Muid });
                    break;
                case 0x03: // 写配置
                    foreach (var p in req.Properties()) state.Config[p.Name] = p.Value;
                    yield return ReplyJson(frame, new { ret = true });
                    break;
                case 0x04: // 读配置: 模组自带的字段 + 写入的配置
                    var config = (JObject)state.Settings.Config.DeepClone();
                    config.Merge(state.Config);
                    config["ret"] = true;
                    config["mac"] = state.Mac;
                    config["firmName"] = state.Settings.FirmName;
                    config["firmVer"] = state.Settings.FirmVer;
                    yield return ReplyJson(frame, config);
                    break;
                case 0x05: // 复位
                    yield return ReplyJson(frame, new { ret = true });
                    break;
                case 0x06: // 固件指纹
                    yield return ReplyJson(frame, new { ret = true, firmName = state.Settings.FirmName, firmVer = state.Settings.FirmVer });
                    break;
                case 0x07: // 写 MAC
                    yield return ReplyJson(frame, new { ret = SetMac(state, (string)req["mac"]) });
                    break;
                case 0x09: // 配置文件数据包
                    yield return ReplyJson(frame, new { ret = Append(state, "config", frame.Data) });
                    break;
                case 0x0B: // RF 标志位
                    yield return ReplyJson(frame, new { ret = state.Settings.RfCalibrated });
                    break;
                case 0x0C: // 配置文件开始
                    state.Files["config"] = new DeviceFile { Type = "config", Length = (long?)req["len"] ?? 0, Crc32 = (string)req["crc32"] };
                    yield return ReplyJson(frame, new { ret = true });
                    break;
                case 0x0D: // 配置文件结束校验
                    yield return ReplyJson(frame, new { ret = Finish(state, "config", (long?)req["len"], (string)req["crc32"]) });
                    break;
                case 0x0E: // 写国家码
                    state.CountryCode = (string)req["country"];
                    yield return ReplyJson(frame, new { ret = state.CountryCode != null });
                    break;
                case 0x0F: // 读国家码
                    yield return ReplyJson(frame, new { ret = state.CountryCode != null, country = state.CountryCode });
                    break;
                case 0x10: // 写 Homekit
                    state.Store["homekit"] = req.ToString(Newtonsoft.Json.Formatting.None);
                    yield return ReplyJson(frame, new { ret = true });
                    break;
                case 0x11: // 读 Homekit
                    var homekit = state.Store.TryGetValue("homekit", out string hk) ? JObject.Parse(hk) : new JObject();
                    homekit["ret"] = hk != null;
                    yield return ReplyJson(frame, homekit);
                    break;
                case 0x12: // 通用写 {type,key,value} 或国家码 V2 (功率表 JSON)
                    if (req["key"] != null && req["type"] != null)
                        yield return ReplyJson(frame, Universal(state, req));
                    else
                    {
                        state.CountryCodeV2 = Text(frame);
                        // 功率表为令牌的国家码生成, 带着该国家码; 模组按它设国家码 (读国家码时回它)
                        if (req["countryCode"] != null) state.CountryCode = (string)req["countryCode"];
                        yield return ReplyJson(frame, new { ret = req.Count > 0 });
                    }
                    break;
                case 0x13: // 读国家码 V2
                    yield return ReplyJson(frame, new { ret = state.CountryCodeV2 != null, info = state.CountryCodeV2 });
                    break;
                case 0x14: // 加密芯片初始化
                    yield return ReplyJson(frame, new { ret = true, randomA = Guid.NewGuid().ToString("N"), selChipID = state.Settings.ChipId, authCode1 = DeviceState.Crc32(state.Settings.ChipId).ToString("x8") });
                    break;
                case 0x15: // 短码
                    yield return ReplyJson(frame, new { ret = true, lotid = state.Settings.LotId });
                    break;
                case 0x16: // 扫地机签名 hash: 由模组的 uuid 和 MAC 算出
                    yield return ReplyJson(frame, new { ret = true, hash = DeviceState.Crc32(state.Uuid + state.Mac).ToString("x8") });
                    break;
                case 0x18: // efuse uuid
                    yield return ReplyJson(frame, new { ret = true, uuid = state.Settings.EfuseUuid, Authkey = state.AuthKey });
                    break;
                case 0x1C: // 通用数据读写
                    yield return ReplyJson(frame, Universal(state, req));
                    break;
                case 0xF0:
                    var ex = AsEx(frame);
                    var answer = ex == null ? null : Extended(state, ex);
                    if (answer != null) yield return answer;
                    break;
            }
        }

        /// <summary>
        /// 0xF0 + 子指令
        /// </summary>
        private BasicFrame Extended(DeviceState state, BasicFrameEx frame)
        {
            var req = Json(frame);
            switch (frame.SubCMD.ConvertByteToHexString())
            {
                case "0011": // 写京东 ckey
                    state.Store["ckey"] = (string)req["ckey"];
                    return ReplyJson(frame, new { ret = state.Store["ckey"] != null });
                case "0012": // 读京东 ckey
                    return ReplyJson(frame, new { ret = state.Store.ContainsKey("ckey"), ckey = state.Store.TryGetValue("ckey", out string ckey) ? ckey : null });
                case "0105": // Thread: 读 MAC (协议类型 06)
                    return ReplyJson(frame, new { ret = true, mac = state.Mac, muid = state.Settings.Muid });
                case "0106": // Thread: 写 MAC
                    return ReplyJson(frame, new { ret = SetMac(state, (string)req["mac"]) });
                case "001b": // 产测通用写
                    state.Store["production:" + req["testItem"]] = (string)req["value"];
                    return ReplyJson(frame, new { ret = req["testItem"] != null });
                case "001c": // 产测通用读
                    bool found = state.Store.TryGetValue("production:" + req["testItem"], out string value);
                    return ReplyJson(frame, new { ret = found, testItem = (string)req["testItem"], type = (string)req["type"], value });
                case "2001": // 产测文件开始
                    var name = FileName(req);
                    state.Files[name] = new DeviceFile { Type = (string)req["fileType"], Length = (long?)req["len"] ?? 0, Crc32 = (string)req["crc32"] };
                    currentFile = name;
                    return ReplyJson(frame, new { ret = true });
                case "2002": // 产测文件数据包
                    return ReplyJson(frame, new { ret = Append(state, currentFile ?? "", frame.Data) });
                case "2003": // 产测文件结束校验
                    var ok = Finish(state, FileName(req), (long?)req["len"], (string)req["crc32"]);
                    currentFile = null;
                    return ReplyJson(frame, new { ret = ok });
            }
            return null;
        }

        private static string FileName(JObject req) => (string)req["fileName"] ?? (string)req["fileType"] ?? "file";

        /// <summary>
        /// 键值存储, type: 0 写, 1 分区写开始, 2 分区数据, 3 分区写结束 (校验 crc32), 4 读, 5 读 CRC32
        /// </summary>
        private static JObject Universal(DeviceState state, JObject req)
        {
            string key = (string)req["key"];
            var rsp = new JObject { ["key"] = key };
            bool ret = key != null;
            switch ((int?)req["type"] ?? -1)
            {
                case 0:
                    state.Store[key] = (string)req["value"] ?? "";
                    rsp["type"] = 0;
                    break;
                case 1:
                    state.Store[key + ":partition"] = "";
                    break;
                case 2:
                    ret = state.Store.TryGetValue(key + ":partition", out string part) && part.Length == ((int?)req["offset"] ?? -1);
                    if (ret) state.Store[key + ":partition"] = part + req["value"];
                    break;
                case 3:
                    ret = state.Store.TryGetValue(key + ":partition", out string whole) && DeviceState.Crc32(whole) == ((int?)req["crc32"] ?? 0);
                    if (ret) state.Store[key] = whole;
                    state.Store.Remove(key + ":partition");
                    break;
                case 4:
                    string value = Own(state, key);
                    ret = value != null || state.Store.TryGetValue(key, out value);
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
            rsp["ret"] = ret;
            if (!ret) rsp["errMsg"] = "no data for " + key;
            return rsp;
        }

        /// <summary>
        /// 模组自己生成的值 (程序只读): 由它的 uuid、MAC 和芯片 id 算出
        /// </summary>
        private static string Own(DeviceState state, string key)
        {
            string seed = state.Uuid + state.Mac + state.Settings.ChipId;
            switch (key)
            {
                case "localAuthSignHash":
                    return DeviceState.Crc32("sign" + seed).ToString("x8");
                case "localAuthSignMessageResult":
                    return state.Store.ContainsKey("localAuthSignMessage") ? "1" : null;
                case "publicKeyMatter":
                case "publicKeyMtls":
                    string pub = DeviceState.Crc32(key + seed).ToString("x8") + DeviceState.Crc32(seed + key).ToString("x8");
                    return new JObject { [key] = pub, ["crc32" + char.ToUpper(key[0]) + key.Substring(1)] = DeviceState.Crc32(pub) }.ToString(Newtonsoft.Json.Formatting.None);
            }
            return null;
        }

        private static bool SetMac(DeviceState state, string mac)
        {
            if (string.IsNullOrEmpty(mac)) return false;
            state.Mac = mac;
            return true;
        }

        private static bool Append(DeviceState state, string name, byte[] data)
        {
            if (!state.Files.TryGetValue(name, out DeviceFile file) || data == null) return false;
            file.Data = file.Data.Concat(data).ToArray();
            return file.Data.Length <= file.Length;
        }

        /// <summary>
        /// 文件结束: 收到的长度和 CRC 与开始时和结束时报的相同
        /// </summary>
        private static bool Finish(DeviceState state, string name, long? len, string crc32)
        {
            if (!state.Files.TryGetValue(name, out DeviceFile file)) return false;
            int crc = DeviceState.Crc32(file.Data);
            file.Checked = file.Data.Length == file.Length && len == file.Length
                && DeviceState.CrcMatches(file.Crc32, crc) && DeviceState.CrcMatches(crc32, crc);
            return file.Checked;
        }
    }
}
