namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 测试带宽
    /// </summary>
    public class TestBandwidthRsp:BaseRsp
    {
        /// <summary>
        /// 带宽
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "bandwidth")]
        public string Bandwidth { get; set; }
    }
}
