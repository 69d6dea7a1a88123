using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux通用授权 请求模型
    /// </summary>
    public class StartWritingFFSInfoReq
    {
        /// <summary>
        /// 长度
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public int Length { get; set; }
    }
}
