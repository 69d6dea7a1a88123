/*
 * Defines the JSON message classes for a request/response protocol. Newtonsoft.Json maps most
 * properties to short keys through JsonProperty attributes. Most response classes derive from
 * BaseRsp and so also carry the "ret" boolean next to their own fields. Classes or properties
 * without attributes, such as EnterTestModeRsp, GetEquipmentTypeRsp and the G lists, map under
 * their C# property names. The Test*Req classes hold only nested enums, whose members are numbered
 * from 0 in declaration order, so reordering them changes the numbers that are sent.
 */
using System.Collections.Generic;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// Has no members, so an instance serializes to an empty JSON object.
    /// </summary>
    public class BaseReq
    {

    }

    /// <summary>
    /// Common base for responses: every derived class inherits the success flag, written and read
    /// under the key "ret".
    /// </summary>
    public class BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attributes and no base class, so it carries no "ret" flag and any JSON
    /// mapping uses the property names as written.
    /// </summary>
    public class EnterTestModeRsp
    {
        public byte NeedWriteMac { get; set; }
        public byte AboutType { get; set; }
        public bool IsNBProduct { get; set; }
        public bool IsChip { get; set; }
        public bool IsPskkey { get; set; }
        public bool IsNewGPIO { get; set; }
        public bool IsDeviceCertificate { get; set; }
        public bool IsSupportCountryCodeV2 { get; set; }
        public bool IsSupportLocalAuthAuthen { get; set; }

        //-1表示没收到
        public int SL { get; set; } = -1;
    }

    public class SequenceInfoReq
    {
        public List<string> G { get; set; }
    }
    /// <summary>
    /// Has the same G list shape as SequenceInfoReq, plus the inherited "ret" flag.
    /// </summary>
    public class SequenceInfoRsp : BaseRsp
    {
        public List<string> G { get; set; }
    }

    public class SetMasterMacReq
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }

    public class WifiFunctionTestReq
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "ssid")]
        public string Ssid { get; set; }
    }

    public class WifiFunctionTestRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "rssi")]
        public double Rssi { get; set; }
    }

    /// <summary>
    /// Uses the same "firmName" and "firmVer" keys as ConfigInfoReqAndRsp, but maps them to
    /// differently named properties.
    /// </summary>
    public class GetMasterFirmwareFingerRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "firmName")]
        public string MasterFirmwareName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "firmVer")]
        public string MasterFirmwareVer { get; set; }
    }

    /// <summary>
    /// Serves as both request and response body; because it derives from BaseRsp, a serialized
    /// request also includes "ret", which defaults to false.
    /// </summary>
    public class ConfigInfoReqAndRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "auzkey")]
        public string Auzkey { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "prod_test")]
        public bool ProdTest { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "ap_ssid")]
        public string ApSsid { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "ap_pwd")]
        public string Appwd { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "firmName")]
        public string FirmName { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "firmVer")]
        public string FirmVer { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "prod_idx")]
        public string Prod_idx { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "pskKey")]
        public string PskKey { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "imei")]
        public string Imei { get; set; }

        /// <summary>
        /// When a key is missing on deserialization, the bool flags stay false and the string
        /// fields stay null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "check_pin")]
        public bool Check_pin { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "check_pid")]
        public bool Check_pid { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "fac_pin")]
        public string Fac_pin { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "authkey")]
        public string Authkey { get; set; }
    }

    public class GetMacAndMuidRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "muid")]
        public string Muid { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }
    public class GetThreadMacRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }

    /// <summary>
    /// Len is a long and Crc32 an int here, whereas DownloadOrCheckNormalFile declares "crc32" as a
    /// string, so the two shapes are not interchangeable.
    /// </summary>
    public class DownloadOrCheckFile
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "len")]
        public long Len { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }
    }

    public class DownloadOrCheckNormalFile
    {

        [Newtonsoft.Json.JsonProperty(PropertyName = "len")]
        public long Len { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "crc32")]
        public string Crc32 { get; set; }

        /// <summary>
        /// Adds a file type and name to the length and checksum, both as plain strings.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "fileType")]
        public string FileType { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "fileName")]
        public string FileName { get; set; }
    }

    public class GetEfuseUuidRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// The key here is "Authkey" with a capital A, unlike "authkey" in ConfigInfoReqAndRsp.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Authkey")]
        public string Authkey { get; set; }
    }

    /// <summary>
    /// Identifies content by length and an MD5 string, with Len as an int rather than the long used
    /// by DownloadOrCheckFile.
    /// </summary>
    public class EndCheckFile
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "len")]
        public int Len { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "md5")]
        public string MD5 { get; set; }
    }

    /// <summary>
    /// Extends the length and MD5 pair of EndCheckFile with a type string and a baud rate.
    /// </summary>
    public class DownloadOrCheckFile2
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "len")]
        public int Len { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "baud")]
        public int Baud { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "md5")]
        public string MD5 { get; set; }
    }

    public class ParametricFileTransfer2Rsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "id")]
        public int Id { get; set; }
    }

    /// <summary>
    /// Size, checksum and baud rate are all 32-bit ints in this request.
    /// </summary>
    public class UpgradeConfigParameterReq
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "baud")]
        public int Baud { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "size")]
        public int Size { get; set; }
    }

    public class StartupUpgradeRsp : BaseRsp
    {
        /// <summary>
        /// Nullable, so a response without "packSize" deserializes to null rather than 0, which
        /// lets a caller tell a missing size from a zero one.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "packSize")]
        public int? PackSize { get; set; }
    }

    public class SetCountryCodeReq
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    public class GetCountryCodeRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// Returns a single "info" string in place of the "country" key used by GetCountryCodeRsp.
    /// </summary>
    public class GetCountryCodeV2Rsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "info")]
        public string Info { get; set; }
    }

    /// <summary>
    /// A single byte with no JSON attribute and no inherited "ret" flag.
    /// </summary>
    public class GetEquipmentTypeRsp
    {
        public byte Type { get; set; }
    }

    public class DongleConnectReq
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "ssid")]
        public string Ssid { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }

    /// <summary>
    /// Pairs the inherited "ret" flag with a free-text "msg" string.
    /// </summary>
    public class DongleConnectRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "msg")]
        public string Msg { get; set; }
    }

    /// <summary>
    /// Holds no data members; only the nested enum carries meaning, with AllBright = 0,
    /// AllExtinguish = 1 and Twinkle = 2.
    /// </summary>
    public class TestLedReq
    {
        /// <summary>
        /// 指示灯状态类型
        /// </summary>
        public enum LedStateType
        {
            /// <summary>
            /// 全部亮
            /// </summary>
            AllBright,
            /// <summary>
            /// 全灭
            /// </summary>
            AllExtinguish,
            /// <summary>
            /// 闪烁
            /// </summary>
            Twinkle
        }
    }

    /// <summary>
    /// Holds only the nested enum, whose values run AllOn = 0, AllOff = 1, Twinkle = 2 by
    /// declaration order.
    /// </summary>
    public class TestRelayReq
    {
        /// <summary>
        /// 继电器动作类型
        /// </summary>
        public enum RelayActionType
        {
            /// <summary>
            /// 全部断开
            /// </summary>
            AllOn,
            /// <summary>
            /// 全部闭合
            /// </summary>
            AllOff,
            /// <summary>
            /// 闪烁
            /// </summary>
            Twinkle
        }
    }

    /// <summary>
    /// Not derived from BaseRsp; it reports only the key number under "keyID".
    /// </summary>
    public class TestKeyRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "keyID")]
        public int KeyId { get; set; }
    }

    /// <summary>
    /// Its enum has six members, numbered 0 through 5 in declaration order from DoorMagnetism to
    /// WaterImmersion.
    /// </summary>
    public class TestSwitchingSensorReq
    {
        /// <summary>
        /// 开关量传感器类型
        /// </summary>
        public enum SwitchingSensorType
        {
            /// <summary>
            /// 门磁
            /// </summary>
            DoorMagnetism,
            /// <summary>
            /// 红外
            /// </summary>
            Infrared,
            /// <summary>
            /// 光敏
            /// </summary>
            Photosensitive,
            /// <summary>
            /// 烟雾
            /// </summary>
            Smoke,
            /// <summary>
            /// 燃气(漏电)
            /// </summary>
            Gas,
            /// <summary>
            /// 水浸
            /// </summary>
            WaterImmersion
        }
    }

    /// <summary>
    /// Its enum has a single member, DoorMagnetism, with value 0.
    /// </summary>
    public class TestSimulationSensorReq
    {
        /// <summary>
        /// 模拟量传感器类型
        /// </summary>
        public enum SimulationSensorType
        {
            /// <summary>
            /// 门磁
            /// </summary>
            DoorMagnetism
        }
    }
}
