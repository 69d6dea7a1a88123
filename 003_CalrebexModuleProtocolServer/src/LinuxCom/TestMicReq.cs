namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 麦克风测试请求
    /// </summary>
    public class TestMicReq
    {
        /// <summary>
        /// 启动或关闭录音
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "speaker")]
        public bool Speaker { get; set; }
    }
}
