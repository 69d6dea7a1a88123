using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 读取扫地机HashInfo
    /// </summary>
    public class ReadSweeperSignHashRsp : BaseRsp
    {
        /// <summary>
        /// HashInfo
        /// </summary>
        [JsonProperty(PropertyName = "hash")]
        public string Hash { get; set; }
    }
}
