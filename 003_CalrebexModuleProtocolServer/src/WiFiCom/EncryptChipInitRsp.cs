/*
 * Holds the reply fields randomA, selChipID and authCode1 as strings, under JSON names identical
 * to the properties; it does not derive from BaseRsp.
 */
using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    public class EncryptChipInitRsp
    {
        
        [JsonProperty(PropertyName = "randomA")]
        public string randomA { get; set; }
        
        [JsonProperty(PropertyName = "selChipID")]
        public string selChipID { get; set; }
        
        [JsonProperty(PropertyName = "authCode1")]
        public string authCode1 { get; set; }
    }
}
