// Stand-in: the memory of the module (device) that the program authorizes. There is no module here, so the
// stand-in keeps what the program writes (MAC, configuration, keys and certificates, country code, files and
// their CRC) and answers the later reads and checks from it. What the module reports about itself before
// anything is written (firmware, capability bytes, its own MAC and ids) comes from DeviceSettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs
{
    /// <summary>
    /// What the module says about itself; loaded from a settings JSON so that a run can match a token
    /// (firmware fingerprint, capability bytes).
    /// </summary>
    public class DeviceSettings
    {
        /// <summary>固件名 / 版本 (固件指纹)</summary>
        public string FirmName { get; set; } = "standin_wifi";
        public string FirmVer { get; set; } = "1.0.0";
        /// <summary>进入产测时回的能力字节 (十六进制)</summary>
        public string Capability { get; set; } = "00";
        /// <summary>出厂 MAC, 程序写入前读到的值</summary>
        public string Mac { get; set; } = "a0b1c2d3e4f5";
        public string Muid { get; set; } = "standin-muid-0001";
        /// <summary>芯片自带的 id: efuse uuid, 短码 (lot id), 加密芯片 id</summary>
        public string EfuseUuid { get; set; } = "standin-efuse-0001";
        public string LotId { get; set; } = "LOT0001";
        public string ChipId { get; set; } = "standin-chip-0001";
        /// <summary>射频校准是否完成</summary>
        public bool RfCalibrated { get; set; } = true;
        /// <summary>模组读配置时带出的其余字段 (check_pin 等)</summary>
        public JObject Config { get; set; } = new JObject();
        /// <summary>进入产测时回的能力 (JSON 协议的模组, 如 Linux: homekitType, writePskKey ...)</summary>
        public JObject TestMode { get; set; } = new JObject();
        /// <summary>模组生来就有的键值 (imei, 它自己生成的公钥 ...), 按键名</summary>
        public Dictionary<string, string> Store { get; set; } = new Dictionary<string, string> { ["imei"] = "860000000000001" };
    }

    /// <summary>
    /// A file the program sent down, with the length and CRC it announced and what arrived.
    /// </summary>
    public class DeviceFile
    {
        public string Type { get; set; }
        public long Length { get; set; }
        public string Crc32 { get; set; }
        public byte[] Data { get; set; } = new byte[0];
        /// <summary>结束校验通过</summary>
        public bool Checked { get; set; }
    }

    public class DeviceState
    {
        public DeviceSettings Settings { get; set; } = new DeviceSettings();

        /// <summary>当前 MAC: 出厂值, 直到程序写入</summary>
        public string Mac { get; set; }
        /// <summary>程序写入的配置 (uuid, auzkey, ap_ssid ...)</summary>
        public JObject Config { get; set; } = new JObject();
        /// <summary>按键名存的密钥、证书和其它键值</summary>
        public Dictionary<string, string> Store { get; set; } = new Dictionary<string, string>();
        public string CountryCode { get; set; }
        /// <summary>第二版国家码 (功率表 JSON, 原样保存)</summary>
        public string CountryCodeV2 { get; set; }
        /// <summary>按类型/名字存的文件</summary>
        public Dictionary<string, DeviceFile> Files { get; set; } = new Dictionary<string, DeviceFile>();

        [JsonIgnore] public string Uuid => (string)Config["uuid"];
        [JsonIgnore] public string AuthKey => (string)(Config["auzkey"] ?? Config["authkey"]);

        public static DeviceState FromSettings(DeviceSettings settings)
        {
            var state = new DeviceState { Settings = settings ?? new DeviceSettings() };
            state.Mac = state.Settings.Mac;
            foreach (var kv in state.Settings.Store) state.Store[kv.Key] = kv.Value;
            return state;
        }

        /// <summary>
        /// 有状态文件时从中接着用 (上次运行写入的内容), 否则从设置文件新建
        /// </summary>
        public static DeviceState Load(string settingsPath, string statePath)
        {
            if (!string.IsNullOrEmpty(statePath) && File.Exists(statePath))
                return JsonConvert.DeserializeObject<DeviceState>(File.ReadAllText(statePath));
            var settings = string.IsNullOrEmpty(settingsPath) ? null : JsonConvert.DeserializeObject<DeviceSettings>(File.ReadAllText(settingsPath));
            return FromSettings(settings);
        }

        public void Save(string statePath)
        {
            if (!string.IsNullOrEmpty(statePath))
                File.WriteAllText(statePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// CRC-32 (IEEE, 0xEDB88320), as a signed int like the program's
        /// </summary>
        public static int Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        public static int Crc32(string text) => Crc32(Encoding.UTF8.GetBytes(text ?? ""));

        /// <summary>
        /// A CRC the program sent as text: decimal (signed or not) or hexadecimal
        /// </summary>
        public static bool CrcMatches(string announced, int crc)
        {
            if (string.IsNullOrEmpty(announced)) return false;
            var text = announced.Trim();
            if (long.TryParse(text, out long dec) && (int)dec == crc) return true;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) text = text.Substring(2);
            return uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out uint hex) && unchecked((int)hex) == crc;
        }
    }
}
