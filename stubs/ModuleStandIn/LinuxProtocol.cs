// Stand-in: a Linux module's protocol (Header 55 AA, JSON bodies; over the serial port, TCP, or the 4G handler of the
// caller), answering every command LinuxComServer and LinuxAuthBll send in the Linux flows from DeviceState.
// Command bytes: LinuxCom.Cmd (test mode 00, configuration 03/04, MAC 05-08, country code 1C/1D) and the literals of
// LinuxAuthBll (IMEI 2F, file download 30-32, FFS 34-37, HomeKit 44/45, key/value 52).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Calrebex.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs
{
    public class LinuxProtocol : ModuleProtocol
    {
        public override string Name => "linux";

        /// <summary>正在下发的文件: 准备时报的类型、MD5 和大小</summary>
        private string fileType, fileMd5;
        /// <summary>正在写的 FFS 数据</summary>
        private List<byte> ffs;
        private int ffsLength;

        public override IEnumerable<BasicFrame> Answer(BasicFrame frame, DeviceState state)
        {
            var req = Json(frame);
            switch (frame.CMD[0])
            {
                case 0x00: // 进入产测: 模组报告自己的能力 (homekitType, writePskKey, writeFirmwareKey, localAuthSign ...)
                    var mode = (JObject)state.Settings.TestMode.DeepClone();
                    mode["ret"] = (string)req["action"] == "enter";
                    yield return ReplyJson(frame, mode);
                    break;
                case 0x03: // 写授权配置 (authKey, uuid, pid, apSSID, apPWD, pskKey ...)
                    foreach (var p in req.Properties()) state.Config[p.Name] = p.Value;
                    yield return ReplyJson(frame, new { ret = !string.IsNullOrEmpty((string)req["uuid"]) && !string.IsNullOrEmpty((string)req["authKey"]) });
                    break;
                case 0x04: // 读授权配置
                    var config = (JObject)state.Config.DeepClone();
                    config["ret"] = config.Count > 0;
                    yield return ReplyJson(frame, config);
                    break;
                case 0x05: // 写主 MAC
                    bool macOk = IsMac((string)req["mac"]);
                    if (macOk) state.Mac = (string)req["mac"];
                    yield return ReplyJson(frame, new { ret = macOk });
                    break;
                case 0x06: // 读主 MAC
                    yield return ReplyJson(frame, new { ret = state.Mac != null, mac = state.Mac });
                    break;
                case 0x07: // 写子 MAC (cpu 1, 2 ...)
                    bool slaveOk = IsMac((string)req["mac"]) && (int?)req["cpu"] > 0;
                    if (slaveOk) state.Store["slaveMac" + req["cpu"]] = (string)req["mac"];
                    yield return ReplyJson(frame, new { ret = slaveOk });
                    break;
                case 0x08: // 读子 MAC
                    bool slave = state.Store.TryGetValue("slaveMac" + req["cpu"], out string slaveMac);
                    yield return ReplyJson(frame, new { ret = slave, mac = slaveMac });
                    break;
                case 0x1C: // 写国家码: 两个大写字母
                    string country = (string)req["country"];
                    bool countryOk = country != null && country.Length == 2 && country.All(c => c >= 'A' && c <= 'Z');
                    if (countryOk) state.CountryCode = country;
                    yield return ReplyJson(frame, new { ret = countryOk });
                    break;
                case 0x1D: // 读国家码
                    yield return ReplyJson(frame, new { ret = state.CountryCode != null, country = state.CountryCode });
                    break;
                case 0x2F: // 读 IMEI (模组自带)
                    bool hasImei = state.Store.TryGetValue("imei", out string imei);
                    yield return ReplyJson(frame, new { ret = hasImei, imei });
                    break;
                case 0x30: // 文件下发准备: fileType, md5, size, fileName
                    fileType = (string)req["fileType"];
                    fileMd5 = (string)req["md5"];
                    state.Files[fileType ?? ""] = new DeviceFile { Type = fileType, Length = (long?)req["size"] ?? 0 };
                    yield return ReplyJson(frame, new { ret = fileType != null && fileMd5 != null && (long?)req["size"] > 0 });
                    break;
                case 0x31: // 文件数据包 (原始字节)
                    DeviceFile part = fileType != null && frame.Data != null && state.Files.TryGetValue(fileType, out part) ? part : null;
                    if (part != null) part.Data = part.Data.Concat(frame.Data).ToArray();
                    yield return ReplyJson(frame, new { ret = part != null && part.Data.Length <= part.Length });
                    break;
                case 0x32: // 文件下发结束: 收到的大小和 MD5 与准备时报的相同
                    bool fileOk = fileType != null && state.Files.TryGetValue(fileType, out DeviceFile file)
                        && (file.Checked = file.Data.Length == file.Length && string.Equals(Md5(file.Data), fileMd5, StringComparison.OrdinalIgnoreCase));
                    fileType = fileMd5 = null;
                    yield return ReplyJson(frame, new { ret = fileOk });
                    break;
                case 0x34: // FFS 写入开始: 总长度
                    ffsLength = (int?)req["length"] ?? 0;
                    ffs = new List<byte>();
                    yield return ReplyJson(frame, new { ret = ffsLength > 0 });
                    break;
                case 0x35: // FFS 数据包 (原始字节)
                    if (ffs != null && frame.Data != null) ffs.AddRange(frame.Data);
                    yield return ReplyJson(frame, new { ret = ffs != null && ffs.Count <= ffsLength });
                    break;
                case 0x36: // FFS 写入结束: 长度和整段 CRC32 相符才保存
                    bool ffsOk = ffs != null && ffs.Count == ffsLength && DeviceState.Crc32(ffs.ToArray()) == ((int?)req["crc32"] ?? 0);
                    if (ffsOk) state.Store["ffs"] = Encoding.UTF8.GetString(ffs.ToArray());
                    ffs = null;
                    yield return ReplyJson(frame, new { ret = ffsOk });
                    break;
                case 0x37: // FFS 校验: 各字段的 CRC32
                    var check = new JObject { ["ret"] = state.Store.TryGetValue("ffs", out string ffsJson) };
                    if (ffsJson != null)
                    {
                        foreach (var p in JObject.Parse(ffsJson).Properties())
                            check[p.Name.Replace("_data", "_crc32")] = DeviceState.Crc32((string)p.Value);
                    }
                    yield return ReplyJson(frame, check);
                    break;
                case 0x44: // 写 HomeKit 数据
                    state.Store["homekit"] = req.ToString(Formatting.None);
                    yield return ReplyJson(frame, new { ret = req["auuid"] != null && req["atoken"] != null });
                    break;
                case 0x45: // 读 HomeKit 数据 (本固件的 HomeKit 版本为 2.0)
                    var homekit = state.Store.TryGetValue("homekit", out string hk) ? JObject.Parse(hk) : new JObject();
                    homekit["ret"] = hk != null;
                    homekit["ver"] = "2.0";
                    yield return ReplyJson(frame, homekit);
                    break;
                case 0x52: // 通用键值读写 {type, key, value}
                    yield return ReplyJson(frame, KeyValue(state, req));
                    break;
            }
        }

        private static readonly string[] Operations = { "write_once", "partition_start", "partition_data", "partition_finish", "read_once", "read_crc32" };

        /// <summary>
        /// type (数字或名字): 0 写, 1 分区写开始, 2 分区数据 (按 offset 接上), 3 分区写结束 (校验 crc32), 4 读, 5 读 CRC32。
        /// 读 publicKeyMatter/publicKeyMtls 时模组给出自己的公钥 (没有就生成), 读 localAuthSignHash 时给出由授权配置算出的
        /// hash, 读 localAuthSignMessageResult 时核对写入的本地签名消息是否针对这个 hash。
        /// </summary>
        private static JObject KeyValue(DeviceState state, JObject req)
        {
            string key = (string)req["key"];
            int type = req["type"]?.Type == JTokenType.Integer ? (int)req["type"] : Array.IndexOf(Operations, (string)req["type"]);
            var rsp = new JObject { ["key"] = key };
            bool ret = key != null;
            string value;
            switch (type)
            {
                case 0:
                    state.Store[key] = req["value"]?.Type == JTokenType.String ? (string)req["value"] : req["value"]?.ToString(Formatting.None) ?? "";
                    break;
                case 1:
                    state.Store[key + ":partition"] = "";
                    ret = (int?)req["size"] > 0;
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
                    if (key == "publicKeyMatter" || key == "publicKeyMtls")
                    {
                        if (!state.Store.TryGetValue(key, out string publicKey))
                            state.Store[key] = publicKey = Sha256(state.Settings.ChipId + ":" + key);
                        rsp["value"] = new JObject { [key] = publicKey, ["crc32" + char.ToUpper(key[0]) + key.Substring(1)] = DeviceState.Crc32(publicKey) }.ToString(Formatting.None);
                    }
                    else if (key == "localAuthSignHash")
                    {
                        ret = state.Uuid != null;
                        rsp["value"] = ret ? SignHash(state) : null;
                    }
                    else if (key == "localAuthSignMessageResult")
                    {
                        var message = state.Store.TryGetValue("localAuthSignMessage", out value) ? JObject.Parse(value) : new JObject();
                        ret = state.Uuid != null && (string)message["hash"] == SignHash(state) && message["sign"]?["r"] != null && message["sign"]?["s"] != null;
                        rsp["value"] = ret ? "success" : "fail";
                    }
                    else
                    {
                        ret = state.Store.TryGetValue(key, out value);
                        rsp["value"] = value;
                    }
                    break;
                case 5:
                    ret = state.Store.TryGetValue(key, out value);
                    rsp["crc32"] = ret ? DeviceState.Crc32(value) : 0;
                    break;
                default:
                    ret = false;
                    break;
            }
            rsp["ret"] = ret;
            if (!ret) rsp["errMsg"] = "no data for " + key;
            return rsp;
        }

        /// <summary>本地验签的 hash: 模组对写入的 uuid 和 authKey 取 SHA-256</summary>
        private static string SignHash(DeviceState state) => Sha256(state.Uuid + ":" + state.Config["authKey"]);

        private static bool IsMac(string mac) =>
            mac != null && mac.Length == 12 && mac.All(Uri.IsHexDigit);

        private static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }
    }
}
