using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 读取国家码V2
    /// </summary>
    public class ReadCountryCodeV2Rsp
    {
        /// <summary>
        /// 返回值
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public string Ret { get; set; }

        /// <summary>
        /// 返回值解释
        /// </summary>
        [JsonProperty(PropertyName = "info")]
        public string Info { get; set; }
    }
}
