using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 抓取图片 Rsp
    /// </summary>
    public class IpcScreenshotsRsp : BaseRsp
    {
        /// <summary>
        /// 返回图片的大小
        /// </summary>
        [JsonProperty(PropertyName = "size")]
        public int Size { get; set; }
    }
}
