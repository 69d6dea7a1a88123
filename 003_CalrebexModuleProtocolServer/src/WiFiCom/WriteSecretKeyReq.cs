using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 写入秘钥
    /// </summary>
    public class WriteSecretKeyReq
    {
        /// <summary>
        /// 秘钥字符串
        /// </summary>
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }

    /// <summary>
    /// 读取秘钥 Rsp
    /// </summary>
    public class ReadSecretKeyRsp : BaseRsp
    {
        /// <summary>
        /// ASCII字符串
        /// </summary>
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }
}
