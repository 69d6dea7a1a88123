namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 摄像头预览响应
    /// </summary>
    public class PreviewVideoRsp:BaseRsp
    {
        /// <summary>
        /// RTSP地址
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "rtspUrl")]
        public string RTSPUrl { get; set; }
    }
}
