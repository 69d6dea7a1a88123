/*
 * Declares JSON shapes for setting and reading a country code. The request carries the country, a
 * work-mode number and a fixed blind-send channel. The response extends BaseRsp with an info
 * string.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Calrebex.Util;
using Calrebex.Module.ProtocolServer.Log;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    public class SetCountryCodeReqV2
    {
        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }

        /// <summary>
        ///  工作模式类型 0->2.4G常规模式 1->2.4G低功耗模式 2->等待指令模式（2Mbps发送）
        /// </summary>
        [JsonProperty(PropertyName = "mode_type")]
        public int Mode_type { get; set; }

        /// <summary>
        /// 盲发固定的信道
        /// </summary>
        [JsonProperty(PropertyName = "ble_ch")]
        public int Ble_ch { get; set; }

    }

    public class GetCountryCodeRspV2 : BaseRsp
    {
        [JsonProperty(PropertyName = "info")]
        public string Info { get; set; }
    }

}
