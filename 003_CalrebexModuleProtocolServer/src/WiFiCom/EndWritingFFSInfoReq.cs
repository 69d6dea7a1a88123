using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 结束Chip配置信息写入
    /// </summary>
    public class EndWritingFFSInfoReq
    {
        /// <summary>
        /// 本次信息的CRC32
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public int CRC32 { get; set; }
    }
}
