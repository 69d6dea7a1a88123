/*
 * Maps the JSON fields amazonUuid and bssUuid onto same-named string properties through
 * Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{
    public class BssParasMode
    {
        /// <summary>
        /// uuid
        /// </summary>
        [JsonProperty(PropertyName = "amazonUuid")]
        public string amazonUuid { get; set; }

        /// <summary>
        /// apptoken
        /// </summary>
        [JsonProperty(PropertyName = "bssUuid")]
        public string bssUuid { get; set; }
    }
}
