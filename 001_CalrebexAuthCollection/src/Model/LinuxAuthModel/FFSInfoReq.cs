using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux通用授权 FFS写入请求
    /// </summary>
    public class FFSInfoReq
    {
        /// <summary>
        /// KeyData
        /// </summary>
        [JsonProperty(PropertyName = "key_data")]
        public string KeyData { get; set; }
        /// <summary>
        /// CertificateData
        /// </summary>
        [JsonProperty(PropertyName = "cert_data")]
        public string CertData { get; set; }
        /// <summary>
        /// PINData
        /// </summary>
        [JsonProperty(PropertyName = "pin_data")]
        public string PINData { get; set; }
        /// <summary>
        /// Dpss
        /// </summary>
        [JsonProperty(PropertyName = "dpss_data")]
        public string DpssData { get; set; }
        /// <summary>
        /// PID
        /// </summary>
        [JsonProperty(PropertyName = "ffspid_data")]
        public string PIDData { get; set; }
        /// <summary>
        /// DSN
        /// </summary>
        [JsonProperty(PropertyName = "ffsdsn_data")]
        public string DSNData { get; set; }
    }
}
