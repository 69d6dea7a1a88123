namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 摄像头测试响应
    /// </summary>
    public class CameraTestRsp:BaseRsp
    {
        /// <summary>
        /// rtsp视频流地址
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "rtspUrl")]
        public string RTSPUrl { get; set; }
    }
}
