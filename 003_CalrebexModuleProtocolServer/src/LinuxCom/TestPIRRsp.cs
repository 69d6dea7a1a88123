using System.Collections.Generic;

namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 人感测试响应
    /// </summary>
    public class TestPIRRsp:BaseRsp
    {
        /// <summary>
        /// 有人传感器的检测时间点列表
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "pirEvent")]
        public List<int> PIREvents { get; set; }
    }
}
