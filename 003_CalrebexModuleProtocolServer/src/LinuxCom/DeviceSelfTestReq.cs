namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// Linux自检测试 1.2.0
    /// </summary>
    public class DeviceSelfTestReq
    {
        /// <summary>
        /// 0.接收自检出厂测试指令，开始建立连接
        /// 1.连接建立完成，sdk告知服务端
        /// 2.自检完成
        /// 3.出厂测试完成
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "DevSelfTest")]
        public int DevSelfTest { get; set; }
    }
}
