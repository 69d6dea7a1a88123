/*
 * Defines the JSON shapes exchanged with a device under test. Request classes describe what is
 * sent, and response classes describe what comes back. JsonProperty attributes fix the exact wire
 * keys, so C# property names can differ from them. Most responses derive from BaseRsp and so carry
 * the shared "ret" flag, while EnterTestModeRsp, TestKeyRsp, TestSimulationSensorRsp and
 * GetSnValueRsp stand alone. Several request classes hold only a nested enum of numeric codes for
 * one test. LinuxComServer names BaseReq as the request type when a command has no body.
 */
using System;
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    /// <summary>
    /// Empty marker type. LinuxComServer names it as the request type argument and passes null for
    /// commands that send no body, and DongleDateReq and GeneralDataReq derive from it.
    /// </summary>
    public class BaseReq
    {
    }

    /// <summary>
    /// Common base for responses; deriving from it adds the "ret" key to a response's JSON mapping.
    /// </summary>
    public class BaseRsp
    {
        /// <summary>
        /// If the JSON omits "ret", Json.NET leaves the property at its default, so Ret reads as
        /// false, the same as an explicit failure.
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
    }

    /// <summary>
    /// 进入测试模式响应:
    /// </summary>
    public class EnterTestModeRsp
    {
        /// <summary>
        /// 固件特性字节:
        /// B6:开发测试固件;
        /// B5:非正式开发固件;
        /// B4:OTA升级;
        /// 固件特性字节:
        /// 0：OTA升级;
        /// 1：正式发布固件;
        /// 2：非正式开发固件;
        /// 3：开发测试固件;
        /// 4：OTA 测试;
        /// 5：生产阶段性测试;
        /// 6：无需检测外设;
        /// 7：需要写入 CID;
        /// </summary>
        public byte FirmwareAttribute { get; set; }

        /// <summary>
        /// 是否需要检验固件检验值
        /// </summary>
        public bool IsNeedCheckFirmware { get; set; }

        /// <summary>
        /// 协议版本
        /// </summary>
        public byte ProtocolVersion { get; set; }

        /// <summary>
        /// 是否需要写入PID
        /// </summary>
        public bool IsWritePid { get; set; }

        /// <summary>
        /// 是否需要烤机
        /// </summary>
        public bool NeedOemConfig { get; set; }

        /// <summary>
        /// 是否需要写入国家代码
        /// </summary>
        public bool IsCountry { get; set; }

        /// <summary>
        /// 是否需要写入授权码(和调试口自定义io相关)
        /// </summary>
        public bool IsNewGPIO { get; set; }

        /// <summary>
        /// 是否需要pk8证书
        /// </summary>
        public bool NeedCertContent { get; set; }

        /// <summary>
        /// 是否需要国家代码v2
        /// </summary>
        public bool NeedCountryV2 { get; set; }

        /// <summary>
        /// 是否需要芯片秘钥（RTL87x0B专用）
        /// </summary>
        public bool NeedChipPrivateKey { get; set; }

        /// <summary>
        /// 是否需要写入蓝牙MAC
        /// </summary>
        public bool NeedWriteBtMac { get; set; }

        /// <summary>
        /// 是否需要写入认证芯片密钥
        /// </summary>
        public bool NeedWriteCertificationSign { get; set; }
    }

    /// <summary>
    /// 开始拆包请求
    /// </summary>
    public class StartSubcontractReq
    {
        /// <summary>
        /// The property keeps the lowercase name cmd; the attribute pins the wire key to "cmd"
        /// regardless of the C# name.
        /// </summary>
        [JsonProperty(PropertyName = "cmd")]
        public string cmd { get; set; }
        [JsonProperty(PropertyName = "packageNum")]
        public int PackageNum { get; set; }
        /// <summary>
        /// This is a signed int, so a CRC-32 with its top bit set has to be carried as a negative
        /// number; for example 0xFFFFFFFF becomes -1.
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }
    }

    /// <summary>
    /// 获取测试设备ID
    /// </summary>
    public class GetEquipmentIdRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "hid")]
        public string Hid { get; set; }
    }

    /// <summary>
    /// 获取机身子类型
    /// </summary>
    public class GetEquipmentIdReq
    {
        /// <summary>
        /// Request and response for the equipment ID share the key "hid". This request class does
        /// not derive from BaseReq, while GetEquipmentIdRsp adds "ret".
        /// </summary>
        [JsonProperty(PropertyName = "hid")]
        public string Hid { get; set; }
    }

    /// <summary>
    /// BLE功能测试请求
    /// </summary>
    public class BleFunctionTestReq
    {
        [JsonProperty(PropertyName = "ssid")]
        public string Ssid { get; set; }
    }

    public class BleRssiDongleFunctionTestReq
    {
        [JsonProperty(PropertyName = "ssid")]
        public string Ssid { get; set; }
        /// <summary>
        /// The C# name modulemac differs from its wire key "mac". Code uses the property name, and
        /// the JSON carries only "mac".
        /// </summary>
        [JsonProperty(PropertyName = "mac")]
        public string modulemac { get;set;}
    }

    /// <summary>
    /// 获取lotID
    /// </summary>
    public class GetLOTidRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "lotid")]
        public string Lotid { get; set; }
    }


    /// <summary>
    /// BLE功能测试响应
    /// </summary>
    public class BleFunctionTestRsp : BaseRsp
    {
        /// <summary>
        /// Signal strength is held as a string, not a number, so any numeric use needs an explicit
        /// parse first.
        /// </summary>
        [JsonProperty(PropertyName = "rssi")]
        public string Rssi { get; set; }
    }
    /// <summary>
    /// 获取Bluetooth固件指纹响应
    /// </summary>
    public class GetMasterFirmwareFingerRsp : BaseRsp
    {
        /// <summary>
        /// The wire keys "firmName" and "firmVer" are shorter than the property names. Renaming the
        /// properties leaves the JSON unchanged, but editing the attribute strings changes the
        /// keys.
        /// </summary>
        [JsonProperty(PropertyName = "firmName")]
        public string MasterFirmwareName { get; set; }

        [JsonProperty(PropertyName = "firmVer")]
        public string MasterFirmwareVer { get; set; }
    }

    /// <summary>
    /// 设置设备识别信息请求
    /// </summary>
    public class SetConfigInfoReq
    {
        /// <summary>
        /// This request writes the key as "auzkey", while GetConfigInfoRsp maps "auzKey". Json.NET
        /// matches names case-insensitively when reading, but serialization emits the exact string
        /// given here.
        /// </summary>
        [JsonProperty(PropertyName = "auzkey")]
        public string Auzkey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }

        /// <summary>
        /// Snake-case keys such as "prod_test" and "bt_mac" keep their underscores on the wire
        /// regardless of the C# names.
        /// </summary>
        [JsonProperty(PropertyName = "prod_test")]
        public string ProdTest { get; set; }

        [JsonProperty(PropertyName = "pid")]
        public string Pid { get; set; }

        [JsonProperty(PropertyName = "bt_mac")]
        public string Bt_mac { get; set; }
    }

    /// <summary>
    /// 获取设备配置信息响应
    /// </summary>
    public class GetConfigInfoRsp : BaseRsp
    {
        /// <summary>
        /// Carries the same six fields as SetConfigInfoReq, plus "ret" from BaseRsp, so written
        /// values can be compared field by field with the values read back.
        /// </summary>
        [JsonProperty(PropertyName = "auzKey")]
        public string Auzkey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }

        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }

        [JsonProperty(PropertyName = "prod_test")]
        public string ProdTest { get; set; }

        [JsonProperty(PropertyName = "pid")]
        public string Pid { get; set; }

        [JsonProperty(PropertyName = "bt_mac")]
        public string Bt_mac { get; set; }
    }

    /// <summary>
    /// 设置设备识别信息请求
    /// </summary>
    public class SetCertifiedSignReq
    {
        //r前面补0
        [JsonProperty(PropertyName = "r")]
        public string R { get; set; }
        //s前面补0
        [JsonProperty(PropertyName = "s")]
        public string S { get; set; }
        /// <summary>
        /// X and Y, like R and S, travel as strings under single-letter keys.
        /// </summary>
        [JsonProperty(PropertyName = "x")]
        public string X { get; set; }
        [JsonProperty(PropertyName = "y")]
        public string Y { get; set; }
    }

    /// <summary>
    /// 写国家码请求
    /// </summary>
    public class SetCountryCodeReq
    {
        /// <summary>
        /// Request and response share the "country" key, so SetCountryCodeReq and GetCountryCodeRsp
        /// carry the value under the same name.
        /// </summary>
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// 设置设备识别信息响应
    /// </summary>
    public class GetCountryCodeRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// 烧入授权码请求
    /// </summary>
    public class SetFirmwareAuthorizationCodeReq
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }

    /// <summary>
    /// Dongle 连接
    /// </summary>
    public class DongleConnectReq
    {
        /// <summary>
        /// Gets or sets the mac.
        /// </summary>
        /// <value>The mac.</value>
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }

    /// <summary>
    /// Dongle 连接
    /// </summary>
    public class DongleConnectRsp : BaseRsp
    {
        /// <summary>
        /// Besides the inherited "ret", the dongle response can carry text under "msg".
        /// </summary>
        [JsonProperty(PropertyName = "msg")]
        public string Msg { get; set; }
    }

    /// <summary>
    /// This class holds no properties, only the LedStateType codes. Each value is explicit, so
    /// reordering the members would not change their numbers.
    /// </summary>
    public class TestLedReq
    {
        public enum LedStateType
        {
            /// <summary>
            /// 全亮命令.
            /// </summary>
            AllBright = 0,

            /// <summary>
            /// 全灭命令.
            /// </summary>
            AllExtinguish = 1,

            /// <summary>
            /// 闪烁.
            /// </summary>
            Twinkle = 2
        }
    }

    /// <summary>
    /// Same layout as TestLedReq: only a nested RelayActionType with fixed values 0 to 2.
    /// </summary>
    public class TestRelayReq
    {
        public enum RelayActionType
        {
            /// <summary>
            /// The on
            /// </summary>
            AllOn = 0,

            /// <summary>
            /// The off
            /// </summary>
            AllOff = 1,

            /// <summary>
            /// The twinkle
            /// </summary>
            Twinkle = 2,
        }
    }

    public class TestKeyRsp
    {
        /// <summary>
        /// The key is reported as an integer under "keyID". The class does not derive from BaseRsp,
        /// so it has no "ret" flag.
        /// </summary>
        [JsonProperty(PropertyName = "keyID")]
        public int KeyId { get; set; }
    }

    /// <summary>
    /// 测试开关量传感器
    /// </summary>
    public class TestSwitchingSensorReq
    {
        /// <summary>
        /// Six sensor kinds, numbered 0 to 5 with explicit values.
        /// </summary>
        public enum SwitchingSensorType
        {
            /// <summary>
            /// 门磁
            /// </summary>
            DoorMagnetism = 0,

            /// <summary>
            /// 红外
            /// </summary>
            Infrared = 1,

            /// <summary>
            /// 光敏
            /// </summary>
            Photosensitive = 2,

            /// <summary>
            /// 烟感
            /// </summary>
            Smoke = 3,

            /// <summary>
            /// 燃气
            /// </summary>
            Gas = 4,

            /// <summary>
            /// 浸水
            /// </summary>
            WaterImmersion = 5
        }
    }

    /// <summary>
    /// 测试模拟量传感器请求
    /// </summary>
    public class TestSimulationSensorReq
    {
        /// <summary>
        /// This enum has a single member with value 0. It shares its name with
        /// SwitchingSensorType.DoorMagnetism but belongs to a separate enum type, so the two do not
        /// convert implicitly.
        /// </summary>
        public enum SimulationSensorType
        {
            /// <summary>
            /// The door magnetism
            /// </summary>
            DoorMagnetism = 0,
            //未支持其他枚举
        }
    }

    public class TestSimulationSensorRsp
    {
        /// <summary>
        /// The keys "S1" and "S2" are uppercase like the property names, and both values are
        /// integers.
        /// </summary>
        [JsonProperty(PropertyName = "S1")]
        public int S1 { get; set; }

        [JsonProperty(PropertyName = "S2")]
        public int S2 { get; set; }
    }

    /// <summary>
    /// 模拟量传感器
    /// </summary>
    public class AnalogSensorReq
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Channel is an int here but a double in AnalogSensorRsp, so a JSON 3 read into the
        /// response becomes 3.0.
        /// </summary>
        [JsonProperty(PropertyName = "ch")]
        public int CH { get; set; }
    }

    public class AnalogSensorRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "ch")]
        public double CH { get; set; }

        /// <summary>
        /// The reading uses the short key "val". As a double, it accepts both integer and
        /// fractional JSON numbers.
        /// </summary>
        [JsonProperty(PropertyName = "val")]
        public double Value { get; set; }
    }

    /// <summary>
    /// 电机类设备测试
    /// </summary>
    public class TestElectricMachineryReq
    {
        /// <summary>
        /// TestRelayReq also has an enum named RelayActionType. Because both are nested, each must
        /// be qualified by its outer class, and they are separate types.
        /// </summary>
        public enum RelayActionType
        {
            /// <summary>
            /// 开启正转命令
            /// </summary>
            PositiveRotation = 0,

            /// <summary>
            /// 开启反转命令
            /// </summary>
            Reversal = 1,

            /// <summary>
            /// 停止命令
            /// </summary>
            Stop = 2,

            Repeated = 3,
        }
    }

    /// <summary>
    /// 电量校准请求
    /// </summary>
    public class SetElectricQuantityCalibrationReq
    {
        /// <summary>
        /// 电量比例系数标校,长度20字节,不足后面补0.
        /// </summary>
        public byte[] Ref { get; set; }
    }

    /// <summary>
    /// These are plain byte properties with no JsonProperty attributes, so Json.NET would use the
    /// property names as keys. The type limits each value to the range 0 to 255.
    /// </summary>
    public class TestColorMixingLampReq
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte Brightness { get; set; }
        public byte ColorTemperature { get; set; }
    }

    /// <summary>
    /// 设备SN序列号(开发模式)
    /// </summary>
    public class SetSnValueReq
    {
        /// <summary>
        /// Writing and reading the SN both use the "sn" key. GetSnValueRsp does not derive from
        /// BaseRsp, so it carries no "ret".
        /// </summary>
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
    }

    public class GetSnValueRsp
    {
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
    }

    /// <summary>
    /// 获取homekit产品信息信息响应
    /// </summary>
    public class ReadHomekitRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "accessoryName")]
        public string AccessoryName { get; set; }

        [JsonProperty(PropertyName = "manufacture")]
        public string Manufacture { get; set; }

        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }

        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }

        /// <summary>
        /// The keys "uuid" and "token" map to properties named Auuid and Atoken.
        /// </summary>
        [JsonProperty(PropertyName = "uuid")]
        public string Auuid { get; set; }

        [JsonProperty(PropertyName = "token")]
        public string Atoken { get; set; }

        [JsonProperty(PropertyName = "setupCode")]
        public string SetupCode { get; set; }

        [JsonProperty(PropertyName = "setupId")]
        public string SetupId { get; set; }
    }

    /// <summary>
    /// 布尔测试请求
    /// </summary>
    public class BoolTestReq
    {
        /// <summary>
        /// Only names the test item, with no parameters.
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }
    }

    /// <summary>
    /// 布尔测试请求(有参数)
    /// </summary>
    public class BoolTestHasParasReq
    {
        /// <summary>
        /// Adds "key" and "value" alongside "testItem". It is a separate class, not a subclass of
        /// BoolTestReq.
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// 布尔测试界面
    /// </summary>
    public class BoolTestRsp : BaseRsp
    {
        /// <summary>
        /// The error code is a string and sits next to the inherited "ret" flag.
        /// </summary>
        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }
    }

    /// <summary>
    /// The result of dongle message sending.
    /// </summary>
    public class DongleMessageRsp : BaseRsp
    {
        /// <summary>
        /// Has the same four keys as GeneralDataRsp ("testItem", "type", "value" and "errCode"),
        /// but is a distinct type, and neither converts to the other.
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }

    }
    /// <summary>
    /// electric计数清零(关闭烤机模式)
    /// </summary>
    public class DongleDateReq:BaseReq
    {
        /// <summary>
        /// Has the same two keys as GeneralDataReq. Both derive from BaseReq, but neither derives
        /// from the other.
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// General response that pairs a test item and type with a string value and error code, plus
    /// "ret".
    /// </summary>
    public class GeneralDataRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }
    }
    /// <summary>
    /// General request naming a test item and a type. Both are free strings, with no fixed set of
    /// values in this class.
    /// </summary>
    public class GeneralDataReq:BaseReq
    {
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }
}
