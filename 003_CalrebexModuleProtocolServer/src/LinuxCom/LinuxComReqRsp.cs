/*
 * Declares the JSON body types for the LinuxCom command set. Reply types derive from BaseRsp and
 * so carry its common fields, while request types derive from nothing. Only the MAC read and write
 * types add members, each mapped by a Newtonsoft.Json attribute to a lowercase key. Every other
 * type declares nothing of its own, so a request of such a type serializes as an empty JSON
 * object.
 */
namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    public class EnterTestModeRsp : BaseRsp
    {
    }

    public class GetMasterFirmwareFingerRsp : BaseRsp
    {
    }

    public class GetSlaveFirmwareFingerReq
    {
    }

    public class GetSlaveFirmwareFingerRsp : BaseRsp
    {
    }

    public class WriteConfigInfoReq_IPC
    {
    }

    public class WriteConfigInfoReq_WiFi
    {
    }

    public class ReadConfigInfoRsp_IPC : BaseRsp
    {
    }

    public class ReadConfigInfoRsp_WiFi : BaseRsp
    {
    }

    /// <summary>
    /// 写主mac
    /// </summary>
    public class WriteMasterMACReq
    {
        /// <summary>
        /// The attribute fixes the JSON key as "mac", whatever the C# property is called, so
        /// renaming MAC does not change the wire format.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    /// <summary>
    /// 读主mac
    /// </summary>
    public class ReadMasterMACRsp : BaseRsp
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    /// <summary>
    /// 写子mac
    /// </summary>
    public class WriteSlaveMACReq
    {
        /// <summary>
        /// "cpu" is sent as a JSON number next to "mac", so a body looks like
        /// {"cpu":1,"mac":"..."}.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "cpu")]
        public int CPU { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    /// <summary>
    /// 读子mac
    /// </summary>
    public class ReadSlaveMACReq
    {
        /// <summary>
        /// The read request carries only the cpu number; the MAC comes back in ReadSlaveMACRsp.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "cpu")]
        public int CPU { get; set; }
    }

    public class ReadSlaveMACRsp : BaseRsp
    {
        /// <summary>
        /// This is the only field the slave-MAC reply adds to the inherited BaseRsp fields.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "mac")]
        public string MAC { get; set; }
    }

    public class TestKeyRsp : BaseRsp
    {
    }

    public class TestLEDReq
    {
    }

    public class WriteBSNReq
    {
    }

    public class ReadBSNRsp : BaseRsp
    {
    }

    public class WriteSNReq
    {
    }

    public class ReadSNRsp : BaseRsp
    {
    }

    public class TestMasterRFReq_Wifi
    {
    }

    public class TestMasterRFRsp_Wifi : BaseRsp
    {
    }

    public class TestMasterRFReq_ZigBee
    {
    }

    public class TestMasterRFRsp_ZigBee : BaseRsp
    {
    }

    public class TestSlaveRFReq_Wifi
    {
    }

    public class TestSlaveRFRsp_Wifi : BaseRsp
    {
    }

    public class TestSlaveRFReq_ZigBee
    {
    }

    public class TestSlaveRFRsp_ZigBee : BaseRsp
    {
    }

    public class TestBandwidthReq
    {
    }
}
