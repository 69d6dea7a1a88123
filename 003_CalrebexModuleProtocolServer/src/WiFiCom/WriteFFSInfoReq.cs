using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 写入配置信息AI
    /// </summary>
    public class WriteFFSInfoReq
    {
        /// <summary>
        /// key的hex
        /// </summary>
        [JsonProperty(PropertyName = "key_data")]
        public string KeyData { get; set; }

        /// <summary>
        /// cert的hex
        /// </summary>
        [JsonProperty(PropertyName = "cert_data")]
        public string CertData { get; set; }

        /// <summary>
        /// PIN的hex
        /// </summary>
        [JsonProperty(PropertyName = "pin_data")]
        public string PINData { get; set; }

        /// <summary>
        /// dpss的hex
        /// </summary>
        [JsonProperty(PropertyName = "dpss_data")]
        public string DpssData { get; set; }

        /// <summary>
        /// pid的hex
        /// </summary>
        [JsonProperty(PropertyName = "ffspid_data")]
        public string PIDData { get; set; }

        /// <summary>
        /// dsn的hex
        /// </summary>
        [JsonProperty(PropertyName = "ffsdsn_data")]
        public string DSNData { get; set; }
    }
}
