using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.ZigbeeCom;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// SetUuidAndAuzKey
    /// </summary>
    public class AuzkeyRsp: BaseRsp
    {
        /// <summary>
        /// AuzKey
        /// </summary>
        [JsonProperty(PropertyName = "auzKey")]
        public string AuzKey { get; set; }
        /// <summary>
        /// Uuid
        /// </summary>
        [JsonProperty(PropertyName = "uuid")]
        public string Uuid { get; set; }
         /// <summary>
        /// 校验Uuid
        /// </summary>
        [JsonProperty(PropertyName = "cu")]
        public bool Check_uuid { get; set; }
    }
}
