/*
 * Deserialized from the device's JSON reply. Besides the inherited ret flag, it carries authKey,
 * uuid, pid, apSSID, apPWD and pskKey under the same keys WriteConfigInfoReq writes. It has no
 * isProductionTest, so that flag is not read back.
 */
using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux读取授权配置回复模型, 字段与WriteConfigInfoReq对应
    /// </summary>
    public class ReadConfigInfoRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "authKey")]
        public string AuthKey { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; }

        [JsonProperty(PropertyName = "pid")]
        public string PID { get; set; }

        [JsonProperty(PropertyName = "apSSID")]
        public string ApSSID { get; set; }

        [JsonProperty(PropertyName = "apPWD")]
        public string ApPWD { get; set; }

        [JsonProperty(PropertyName = "pskKey")]
        public string PskKey { get; set; }
    }
}
