namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// Linux红外摄像头测试
    /// </summary>
    public class TestIRCutReq
    {
        /// <summary>
        /// IRCUT开关状态
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ircutSwitch")]
        public int IRCUTSwitch { get; set; }

    }
}
