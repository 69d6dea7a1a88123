/*
 * Reply with twelve string fields on top of the BaseRsp members. Eleven of them reuse the JSON
 * names sent by SetHomekitAtokenReq, so both sides stay matched only while those attribute names
 * agree.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 读取产测数据
    /// </summary>
    public class GetHomekitAtokenRsp : BaseRsp
    {
        /// <summary>
        /// The JSON names match the property names except for the lower-case first letter.
        /// </summary>
        [JsonProperty(PropertyName = "accessoryName")]
        public string AccessoryName { get; set; }

        [JsonProperty(PropertyName = "manufacture")]
        public string Manufacture { get; set; }

        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }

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

        [JsonProperty(PropertyName = "setupCode")]
        public string SetupCode { get; set; }

        /// <summary>
        /// Present only in this reply and not in the write request, so it is null when the device
        /// leaves it out.
        /// </summary>
        [JsonProperty(PropertyName = "ver")]
        public string Ver { get; set; }
    }
}
