using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 设置SN值
    /// </summary>
    public class SetSnValueReq
    {
        /// <summary>
        /// SN序列号
        /// </summary>
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
    }

    /// <summary>
    /// 获取SN值 Rsp
    /// </summary>
    public class GetSnValueRsp
    {
        /// <summary>
        /// SN序列号
        /// </summary>
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
    }
}
