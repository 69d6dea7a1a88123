/*
 * Serialized as the JSON body written to the device. Its keys match ReadConfigInfoRsp plus
 * isProductionTest. Being a bool, that flag is always sent and is false unless set, while
 * unassigned strings go out as null under Newtonsoft's default settings.
 */
using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux写入授权配置请求模型
    /// </summary>
    public class WriteConfigInfoReq
    {
        [JsonProperty(PropertyName = "authKey")]
        public string AuthKey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; }

        [JsonProperty(PropertyName = "pid")]
        public string PID { get; set; }

        [JsonProperty(PropertyName = "isProductionTest")]
        public bool IsProductionTest { get; set; }

        [JsonProperty(PropertyName = "apSSID")]
        public string ApSSID { get; set; }

        [JsonProperty(PropertyName = "apPWD")]
        public string ApPWD { get; set; }

        [JsonProperty(PropertyName = "pskKey")]
        public string PskKey { get; set; }
    }
}
