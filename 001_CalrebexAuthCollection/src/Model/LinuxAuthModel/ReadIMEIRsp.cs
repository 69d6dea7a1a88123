/*
 * Maps the reply keys ret (from BaseRsp) and imei onto Ret and Imei.
 */
using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux读取IMEI回复模型
    /// </summary>
    public class ReadIMEIRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "imei")]
        public string Imei { get; set; }
    }
}
