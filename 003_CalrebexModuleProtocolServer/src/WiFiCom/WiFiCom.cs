/*
 * Declares JSON shapes for a ckey exchange. The request carries a ckey string, and the response
 * extends BaseRsp with the same ckey field.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Calrebex.Util;
using Calrebex.Module.ProtocolServer.Log;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    public class SetCkeyValueReq
    {
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }

    public class GetCkeyValueRsp : BaseRsp
    {
        [JsonProperty(PropertyName = "ckey")]
        public string Ckey { get; set; }
    }
}
