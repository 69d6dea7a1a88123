using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux通用配置一次性读取(命令82, read_once)回复模型
    /// </summary>
    public class GeneralConfigReadOnceRsp : BaseRsp
    {
        /// <summary>
        /// 返回的值
        /// </summary>
        public string value { get; set; }
    }
}
