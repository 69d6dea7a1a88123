/*
 * Write request with eleven string fields, each sent under the JSON name in its attribute.
 * GetHomekitAtokenRsp reads back the same names plus "ver". Unlike that reply, it derives from no
 * base class, so it carries no shared request fields.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 写入产测数据
    /// </summary>
    public class SetHomekitAtokenReq
    {
        [JsonProperty(PropertyName = "accessoryName")]
        public string AccessoryName { get; set; }

        [JsonProperty(PropertyName = "manufacture")]
        public string Manufacture { get; set; }

        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }

        /// <summary>
        /// Sent as "sn", the same key that SetSnValueReq uses for its serial number.
        /// </summary>
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
        
        [JsonProperty(PropertyName = "auuid")]
        public string Auuid { get; set; }

        [JsonProperty(PropertyName = "atoken")]
        public string Atoken { get; set; }
        
        [JsonProperty(PropertyName = "setupSalt")]
        public string SetupSalt { get; set; }
        
        [JsonProperty(PropertyName = "setupVerify")]
        public string SetupVerify { get; set; }

        [JsonProperty(PropertyName = "setupId")]
        public string SetupId { get; set; }

        [JsonProperty(PropertyName = "productData")]
        public string ProductData { get; set; }

        /// <summary>
        /// Last field. Any field left unset is serialized as null under default settings.
        /// </summary>
        [JsonProperty(PropertyName = "setupCode")]
        public string SetupCode { get; set; }
    }
}
