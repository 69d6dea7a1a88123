using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// PSM模式测试 Rsp
    /// </summary>
    public class PSMTestRsp: BaseRsp
    {
        /// <summary>
        /// PSM模式
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "mode")]
        public PSMMode Mode { get; set; }
    }
}
