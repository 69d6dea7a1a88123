using Newtonsoft.Json;
using System;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 查询Dongle中的boxMessage Rsp
    /// </summary>
    public class DongleMessageRsp : BaseRsp
    {
        /// <summary>
        /// 固件信息
        /// </summary>
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }
    }

    /// <summary>
    /// 同步设备信息给Box
    /// </summary>
    public class SyncDevicesMessageReq : BaseReq
    {
        /// <summary>
        /// 最大同步工作时间
        /// </summary>
        [JsonProperty(PropertyName = "max_sync_time")]
        public int max_sync_time { get; set; }
    }

    /// <summary>
    /// 同步设备信息给Box Rsp
    /// </summary>
    public class SyncDevicesMessageRsp : BaseRsp
    {
        /// <summary>
        /// Box的uuid
        /// </summary>
        [JsonProperty(PropertyName = "uuid")]
        public string uuid { get; set; }

        /// <summary>
        /// JSON key "fac_pin" is kept in snake case like the other fields of this reply.
        /// </summary>
        [JsonProperty(PropertyName = "fac_pin")]
        public string fac_pin { get; set; }

        /// <summary>
        /// APP的Name
        /// </summary>
        [JsonProperty(PropertyName = "app_name")]
        public string app_name { get; set; }

        /// <summary>
        /// APP的Version
        /// </summary>
        [JsonProperty(PropertyName = "app_ver")]
        public string app_ver { get; set; }

        /// <summary>
        /// Box的AP_SSID
        /// </summary>
        [JsonProperty(PropertyName = "ap_ssid")]
        public string ap_ssid { get; set; }

        /// <summary>
        /// Box的Mac
        /// </summary>
        [JsonProperty(PropertyName = "mac")]
        public string mac { get; set; }
    }
}
