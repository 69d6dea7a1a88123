using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux通用授权 请求模型
    /// </summary>
    public class EndWritingFFSInfoReq
    {
        /// <summary>
        /// CRC32
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public int CRC32 { get; set; }
    }
}
