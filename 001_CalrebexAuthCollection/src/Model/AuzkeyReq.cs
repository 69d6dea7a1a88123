using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{

    /// <summary>
    /// SetUuidAndAuzKey
    /// </summary>
    public class AuzkeyReq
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
      
    }
}
