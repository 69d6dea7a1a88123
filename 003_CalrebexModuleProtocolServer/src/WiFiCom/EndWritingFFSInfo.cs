using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 结束Chip配置信息写入
    /// </summary>
    public class EndWritingFFSInfo
    {
        /// <summary>
        /// 本次信息的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public int CRC32 { get; set; }
    }

    /// <summary>
    /// 获取Chip中保存配置文件的CRC32(扫地机)
    /// </summary>
    public class CRCFFSInfo: BaseRsp
    {
        /// <summary>
        /// key的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "key_crc32")]
        public int KeyDataCRC32 { get; set; }

        /// <summary>
        /// cert的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "cert_crc32")]
        public int CertDataCRC32 { get; set; }

        /// <summary>
        /// PIN的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "pin_crc32")]
        public int PINDataCRC32 { get; set; }

        /// <summary>
        /// dpss的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "dpss_crc32")]
        public int DpssDataCRC32 { get; set; }

        /// <summary>
        /// pid的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "ffspid_crc32")]
        public int PIDDataCRC32 { get; set; }

        /// <summary>
        /// dsn的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "ffsdsn_crc32")]
        public int DSNDataCRC32 { get; set; }

    }
}
