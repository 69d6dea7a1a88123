/*
 * Plain data classes that define the JSON shapes of request and response messages, mostly mapped
 * onto short wire keys through Newtonsoft.Json attributes and otherwise serialized under their C#
 * member names. Most message kinds come as a Req/Rsp pair. Several responses inherit the boolean
 * "ret" from BaseRsp, so one payload fills both the flag and the subclass fields. The classes hold
 * no behaviour and share no state; any ordering lives in the code that sends them. Defaults set by
 * initializers survive deserialization when the matching key is absent.
 */
using Newtonsoft.Json;
using System;

namespace Calrebex.Module.ProtocolServer.ZigbeeCom
{
    /// <summary>
    /// On deserialization a payload without "ret" leaves Ret at false, the same as an explicit
    /// false.
    /// </summary>
    public class BaseRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }

        public BaseRsp()
        {

        }
    }

    /// <summary>
    /// No JsonProperty here, so Newtonsoft writes the key as "ChannelNumber" exactly.
    /// </summary>
    public class EnterTestModeReq
    {
        public int ChannelNumber { get; set; }
    }

    public class PlcEnterTestModeReq
    {
        public string action { get; set; }
    }

    /// <summary>
    /// None of these members carry attributes, so keys match the C# names. Every flag is false
    /// unless the payload sets it.
    /// </summary>
    public class EnterTestModeRsp
    {
        public int ChannelNumber { get; set; }
        public ProductionTestType TestType { get; set; }
        /// <summary>
        /// Members after GateWay number themselves implicitly: PRODUCTION_TEST_MODE_START is 2,
        /// PRODUCTION_TEST_MODE_RESUME is 3, New is 4 and Old is 5. Inserting or reordering a
        /// member shifts all later values.
        /// </summary>
        public enum ProductionTestType
        {
            Module = 0,
            GateWay = 1,
            PRODUCTION_TEST_MODE_START,
            PRODUCTION_TEST_MODE_RESUME,
            New,
            Old
        }
        public bool IsWritePid { get; set; }
        public bool IsWriteSign { get; set; }
        public bool IsWriteAuthKey { get; set; }
        public bool IsConfigGPIO { get; set; }
        public bool IsSupportCountryCodeV2 { get; set; }
        public bool IsWriteSN { get; set; }
        public bool IsNewGPIO { get; set; }
        public bool SubDeviceIsBle { get; set; }
        public bool SubDeviceIsWifi { get; set; }
        public bool IsZigbeeRFPowerExt { get; set; }
        public bool NeedLockChip { get; set; }
        public bool IsSupportReadInstallcode { get; set; }
    }

    public class MACReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    /// <summary>
    /// The property name differs from its key. It maps to "dongle_mac", the same key DongleMACRsp
    /// reads into DongleMAC.
    /// </summary>
    public class DongleMACReq
    {
        [JsonProperty(PropertyName = "dongle_mac")]
        public string GetDonglePara { get; set; }
    }

    public class MACRsp
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    public class DongleMACRsp
    {
        [JsonProperty(PropertyName = "dongle_mac")]
        public string DongleMAC { get; set; }
    }
    public class PIDReq
    {
        [JsonProperty(PropertyName = "PID")]
        public string PID { get; set; }
    }

    public class PIDRsp
    {
        [JsonProperty(PropertyName = "PID")]
        public string PID { get; set; }
    }

    /// <summary>
    /// Inherits "ret", so one object carries the flag plus the four firmware strings. "N" and "V"
    /// are taken verbatim as separate keys.
    /// </summary>
    public class GetFirmwareFingerRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "firmName")]
        public string FirmwareName { get; set; }

        [JsonProperty(PropertyName = "firmVer")]
        public string FirmwareVer { get; set; }

        [JsonProperty(PropertyName = "N")]
        public string FirmwareN { get; set; }

        [JsonProperty(PropertyName = "V")]
        public string FirmwareV { get; set; }
    }

    public class WriteFirmwareKeyReq
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
    }
    #region RF Test
    public class RFTestReq
    {
        [JsonProperty(PropertyName = "send")]
        public int Send { get; set; }
    }

    /// <summary>
    /// Serializes the inherited "send" together with "mac" in one object.
    /// </summary>
    public class RFDongleTestReq : RFTestReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }

    /// <summary>
    /// The key "ret" is a string here, a bool in BaseRsp and an int in RSSIRsp. The payload's value
    /// type decides which class can read it.
    /// </summary>
    public class RFTestRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public string Recieve { get; set; }
    }

    /// <summary>
    /// Adds "rssi" to the inherited "ret", both as strings.
    /// </summary>
    public class RFDongleTestRsp : RFTestRsp
    {
        [JsonProperty(PropertyName = "rssi")]
        public string RSSI { get; set; }
    }

    /// <summary>
    /// Stands apart from RFTestRsp and reads "freq_offset" and "rssi" only, with no "ret".
    /// </summary>
    public class RFTestRspPLC
    {
        [JsonProperty(PropertyName = "freq_offset")]
        public string Freq_offset { get; set; }

        [JsonProperty(PropertyName = "rssi")]
        public string RSSI { get; set; }
    }

    #endregion
    #region LED Test
    public class LEDTestReq
    {
        public LightActionType LightAction { get; set; }
    }
    #endregion

    #region Relay Test

    public class RelayTestReq
    {
        public RelayActionType RelayAction { get; set; }
    }

    #endregion

    #region Key Test

    /// <summary>
    /// Nullable, so a payload without "keyID" leaves null rather than 0, keeping "no key" apart
    /// from key 0.
    /// </summary>
    public class KeyRsp
    {
        [JsonProperty(PropertyName = "keyID")]
        public int? KeyID { get; set; }
    }

    #endregion

    #region  Sensor Test

    public class OnOffSensorTestReq
    {
        public OnOffSensorType Type { get; set; }
    }

    /// <summary>
    /// Besides the inherited "ret", Type, Index and Result use their C# names as keys.
    /// </summary>
    public class OnOffSensorTestRsp:BaseRsp
    {
        public OnOffSensorType Type { get; set; }

        public int Index { get; set; }

        public bool Result { get; set; }
    }

    public class AnalogSensorTestReq
    {
        public AnalogSensorType AnalogSensorType { get; set; }
    }

    public class AnalogSensorTestRsp
    {
        [JsonProperty(PropertyName = "S1")]
        public double S1 { get; set; }

        [JsonProperty(PropertyName = "S2")]
        public double S2 { get; set; }
    }

    #endregion

    #region ColorLight Test

    public class ColorLightTestReq
    {
        public ColorLightType ColorLightType { get; set; }
    }

    #endregion

    #region Motor Test

    public class MotorTestReq
    {
        public MotorActionType MotorAction { get; set; }
    }

    #endregion

    #region RSSI Test
    public class RSSIRsp
    {
        [JsonProperty(PropertyName = "ret")]
        public int Ret { get; set; }
    }
    #endregion

    #region AnalogSensor
    /// <summary>
    /// The short keys "v" and "p" map onto Voltage and Power as integers.
    /// </summary>
    public class CalibrateQuantityReq
    {
        [JsonProperty(PropertyName = "v")]
        public int Voltage { get; set; }

        [JsonProperty(PropertyName = "p")]
        public int Power { get; set; }
    }

    /// <summary>
    /// The request sends the channel "ch" as an int.
    /// </summary>
    public class AnalogSensorReq
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "ch")]
        public int CH { get; set; }
    }

    /// <summary>
    /// The response reads "ch" and "val" as double, unlike the int channel in AnalogSensorReq.
    /// </summary>
    public class AnalogSensorRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "ch")]
        public double CH { get; set; }
        [JsonProperty(PropertyName = "val")]
        public double Value { get; set; }
    }
    #endregion

    #region BoolTestItem
    public class BoolTestReq
    {
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }
    }

    /// <summary>
    /// Adds a key/value string pair to the same "testItem" used by BoolTestReq.
    /// </summary>
    public class BoolTestHasParasReq
    {
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// "errCode" is a string here but an int in MACWriteRsp and MACWriteRspPlc.
    /// </summary>
    public class BoolTestRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }
    }

    #endregion

    #region SubDevicePassThrough
    /// <summary>
    /// The request and response declare the same three keys and types, so both share one JSON
    /// shape. data_len is a uint and cannot express a negative length.
    /// </summary>
    public class SubDevicePassthroughReq_ZigBee
    {
        [JsonProperty(PropertyName = "devid")]
        public string DeviceId { get; set; }
        [JsonProperty(PropertyName = "data_len")]
        public uint DataLength { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public string PayLoad { get; set; }
    }

    public class SubDevicePassthroughRsp_ZigBee
    {
        [JsonProperty(PropertyName = "devid")]
        public string DeviceId { get; set; }
        [JsonProperty(PropertyName = "data_len")]
        public uint DataLength { get; set; }
        [JsonProperty(PropertyName = "payload")]
        public string PayLoad { get; set; }
    }
    #endregion

    #region EnterSleepMode
    public class EnterSleepModeReq
    {
        [JsonProperty(PropertyName = "sleepTime")]
        public int SleepTime { get; set; }
    }

    #endregion

    #region UpgradeConfig
    /// <summary>
    /// Crc32 is a signed int, so a checksum of 0x80000000 or more fits only as a negative value,
    /// e.g. 0xFFFFFFFF as -1.
    /// </summary>
    public class UpgradeConfigParameterReq
    {
        [JsonProperty(PropertyName = "baud")]
        public int Baud { get; set; }

        [JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }

        [JsonProperty(PropertyName = "size")]
        public int Size { get; set; }
    }
    #endregion

    #region MACWriteOnce
    public class MACWriteReq
    {
        [JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    /// <summary>
    /// The initializer keeps ErrCode at -1 when the payload has no "errCode", so a missing code is
    /// distinguishable from 0.
    /// </summary>
    public class MACWriteRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "errCode")]
        public int ErrCode { get; set; } = -1;
    }

    /// <summary>
    /// Same -1 default as MACWriteRsp, plus an optional "errMsg" string.
    /// </summary>
    public class MACWriteRspPlc : BaseRsp
    {
        [JsonProperty(PropertyName = "errMsg")]
        public string ErrMsg { get; set; }
        [JsonProperty(PropertyName = "errCode")]
        public int ErrCode { get; set; } = -1;
    }
    #endregion

    #region SendTest
    public class SendTestResult
    {
        [JsonProperty(PropertyName = "result")]
        public bool Result { get; set; }
    }
    #endregion

    #region CountryCode
    /// <summary>
    /// BaseReq declares no members, so the JSON holds only "country".
    /// </summary>
    public class CountryCodeReq : BaseReq
    {
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    public class CountryCodeRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// Replaces "country" with a single "info" string next to the inherited "ret".
    /// </summary>
    public class CountryCodeV2Rsp : BaseRsp
    {
        [JsonProperty(PropertyName = "info")]
        public string Info { get; set; }
    }
    #endregion

    #region GeneralConfig
    /// <summary>
    /// These classes use public fields without attributes; Newtonsoft serializes them under their
    /// field names. The type initializers tag each operation: 0 write once, 1 partition start, 2
    /// partition data, 3 partition finish, 4 read once, 5 read CRC32. A caller that leaves type
    /// alone sends that tag.
    /// </summary>
    public class GeneralConfigWriteOnceReq
    {
        public string key;
        public string value;
        public int type = 0;
        /// <summary>
        /// Defaults to "utf8", whereas GeneralConfigReadOnceReq defaults encode to an empty string.
        /// </summary>
        public string encode = "utf8";
    }

    /// <summary>
    /// Echoes type, key and value back alongside ret.
    /// </summary>
    public class GeneralConfigWriteOnceRsp
    {
        public bool ret;
        public int type;
        public string key;
        public string value;
    }


    public class GeneralConfigReadCRC32Req
    {
        public string key;
        public int type = 5;
    }

    public class GeneralConfigReadCRC32Rsp
    {
        public bool ret;
        public string key;
        /// <summary>
        /// Signed int, so the same negative-value rule as UpgradeConfigParameterReq applies to
        /// large checksums.
        /// </summary>
        public int crc32;
    }

    public class GeneralConfigReadOnceReq
    {
        public string key;
        public int type = 4;
        public string encode = "";
    }

    public class GeneralConfigReadOnceRsp
    {
        public bool ret;
        public string key;
        public string value;
    }
    public class GeneralConfigPartitionStartReq
    {
        public string key;
        public int size;
        public int type = 1;
    }

    /// <summary>
    /// Each data chunk carries its own offset, so chunks are located by that value and not only by
    /// send order.
    /// </summary>
    public class GeneralConfigPartitionDataReq
    {
        public string key;
        public string value;
        public int offset;
        public int type = 2;
    }

    public class GeneralConfigPartitionFinishReq
    {
        public string key;
        /// <summary>
        /// Signed int, so a large checksum is sent as a negative value, e.g. 0xFFFFFFFF as -1.
        /// </summary>
        public int crc32;
        public int type = 3;
    }
    #endregion

    #region Config
    /// <summary>
    /// Here "crc32" is read as a string, unlike the int used in the GeneralConfig and upgrade
    /// classes.
    /// </summary>
    public class ConfigRsp : BaseRsp
    {

        [JsonProperty(PropertyName = "crc32")]
        public string Crc32 { get; set; }
    }
    #endregion

    #region BatteryStatus
    /// <summary>
    /// The single-letter keys "B" and "P" map onto Voltage and Power as integers.
    /// </summary>
    public class TestBatteryStatusRsp
    {
        [JsonProperty(PropertyName = "B")]
        public int Voltage { get; set; }

        [JsonProperty(PropertyName = "P")]
        public int Power { get; set; }
    }
    #endregion

    #region Cloud POST PUT
    /// <summary>
    /// Adds "auzKey", "uuid" and the boolean "cu" to the inherited "ret". Check_uuid is false when
    /// "cu" is absent.
    /// </summary>
    public class AuthorizationInfoRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "auzKey")]
        public string AuzKey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
        [JsonProperty(PropertyName = "cu")]
        public bool Check_uuid { get; set; }
    }
    #endregion
}
