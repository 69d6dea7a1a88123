namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 红外灯测试请求
    /// </summary>
    public class TestIRLEDReq
    {
        /// <summary>
        /// 红外灯开关
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "irLED")]
        public bool IRLED { get; set; }
    }
}
