using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 启动Chip配置信息写入
    /// </summary>
    public class StartWritingFFSInfoReq
    {
        /// <summary>
        /// 待写入的信息长度
        /// </summary>
        [JsonProperty(PropertyName = "length")]
        public int Length { get; set; }
    }
}
