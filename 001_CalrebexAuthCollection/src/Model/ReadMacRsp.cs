/*
 * Extends the Bluetooth protocol's BaseRsp with the MAC string read back, under the JSON field
 * mac.
 */
using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.BleCom;

namespace Calrebex.AuthCollection.Model
{
    public class ReadMacRsp:BaseRsp
    {
        /// <summary>
        /// 形如AABBCCDDEEFF的mac地址字符串
        /// </summary>
        [JsonProperty(PropertyName = "mac")]
        public string Mac { get; set; }
    }
}
