/*
 * Carries randomB and authCode2 as strings, under JSON names identical to the properties.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    public class EncryptChipDownLinkAuthReq
    {

        
        [JsonProperty(PropertyName = "randomB")]
        public string randomB { get; set; }
        
        [JsonProperty(PropertyName = "authCode2")]
        public string authCode2 { get; set; }
    }
}
