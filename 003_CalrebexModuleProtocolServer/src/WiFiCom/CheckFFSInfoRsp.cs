using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 校验Chip中配置信息是否有异常
    /// </summary>
    public class CheckFFSInfoRsp: BaseRsp
    {
        /// <summary>
        /// key的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "key_crc32")]
        public int KeyCRC32 { get; set; }

        /// <summary>
        /// cert的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "cert_crc32")]
        public int CertCRC32 { get; set; }

        /// <summary>
        /// PIN的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "pin_crc32")]
        public int PINCRC32 { get; set; }

        /// <summary>
        /// dpss的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "dpss_crc32")]
        public int DpssCRC32 { get; set; }

        /// <summary>
        /// pid的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "ffspid_crc32")]
        public int PIDCRC32 { get; set; }

        /// <summary>
        /// dsn的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "ffsdsn_crc32")]
        public int DSNCRC32 { get; set; }
    }
}
