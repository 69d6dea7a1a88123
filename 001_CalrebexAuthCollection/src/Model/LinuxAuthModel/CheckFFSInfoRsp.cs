using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux检查FFS授权数据读回复模型
    /// </summary>
    public class CheckFFSInfoRsp : BaseRsp
    {
        /// <summary>
        /// KeyData
        /// </summary>
        [JsonProperty(PropertyName = "key_crc32")]
        public int KeyDataCRC32 { get; set; }
        /// <summary>
        /// CertificateData
        /// </summary>
        [JsonProperty(PropertyName = "cert_crc32")]
        public int CertDataCRC32 { get; set; }
        /// <summary>
        /// PINData
        /// </summary>
        [JsonProperty(PropertyName = "pin_crc32")]
        public int PINDataCRC32 { get; set; }
        /// <summary>
        /// Dpss
        /// </summary>
        [JsonProperty(PropertyName = "dpss_crc32")]
        public int DpssDataCRC32 { get; set; }
        /// <summary>
        /// PID
        /// </summary>
        [JsonProperty(PropertyName = "ffspid_crc32")]
        public int PIDDataCRC32 { get; set; }
        /// <summary>
        /// DSN
        /// </summary>
        [JsonProperty(PropertyName = "ffsdsn_crc32")]
        public int DSNDataCRC32 { get; set; }
    }
}
