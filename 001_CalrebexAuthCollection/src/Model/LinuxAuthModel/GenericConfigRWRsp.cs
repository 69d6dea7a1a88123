using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux通用配置读写(命令82)回复模型
    /// </summary>
    public class GenericConfigRWRsp : BaseRsp
    {
        /// <summary>
        /// 读取firmwareKey时返回的值
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string FirmwareKey { get; set; }
    }
}
