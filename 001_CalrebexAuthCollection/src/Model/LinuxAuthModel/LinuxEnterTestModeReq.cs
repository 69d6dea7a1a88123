using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux通用授权 进入授权模式请求模型
    /// </summary>
    public class LinuxEnterTestModeReq
    {
        /// <summary>
        /// 意图
        /// </summary>
        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }
    }
}
