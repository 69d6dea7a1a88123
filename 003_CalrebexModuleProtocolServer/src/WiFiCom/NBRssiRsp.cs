using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 获取NB网络信号强度 Rsp
    /// </summary>
    public class NBRssiRsp : BaseRsp
    {
        /// <summary>
        /// 信号强度
        /// </summary>
        [JsonProperty(PropertyName = "rssi")]
        public int Rssi { get; set; }
    }
}
