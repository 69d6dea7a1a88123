namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// 摄像头预览
    /// </summary>
    public class PreviewVideoReq
    {
        /// <summary>
        /// 直播或者本地
        /// 0：本地，1：直播，该参数保留
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "live")]
        public int Live { get; set; }
    }
}
