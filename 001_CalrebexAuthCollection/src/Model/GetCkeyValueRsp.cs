/*
 * Pairs a ckey request and reply. SetCkeyValueReq serializes only the ckey string, and
 * GetCkeyValueRsp adds the same ckey field to the WiFi protocol's BaseRsp.
 */
using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace Calrebex.AuthCollection.Model
{
    public class SetCkeyValueReq

    {
        /// <summary>
        /// CKEY
        /// </summary>
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }

    /// <summary>
    /// 获取CKEY回复模型
    /// </summary>
    public class GetCkeyValueRsp:BaseRsp
    {
        /// <summary>
        /// CKEY
        /// </summary>
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }
}
