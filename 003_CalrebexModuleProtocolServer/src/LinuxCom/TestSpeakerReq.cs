namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 扬声器测试请求
    /// </summary>
    public class TestSpeakerReq
    {
        /// <summary>
        /// 启动或关闭录音
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "sound")]
        public bool Sound { get; set; }
    }
}
