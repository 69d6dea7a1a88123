using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.BleCom
{
    /// <summary>
    /// Reply to the dongle device-sync command; each field maps to the JSON key named in its
    /// attribute.
    /// </summary>
    public class SyncDevicesMessageRsp : BaseRsp
    {

        /// <summary>
        /// 设备唯一码
        /// </summary>
        [JsonProperty(PropertyName = "uuid")]
        public string uuid { get; set; }
        /// <summary>
        /// 模组cp物料号
        /// </summary>
        [JsonProperty(PropertyName = "fac_pin")]
        public string fac_pin { get; set; }

        /// <summary>
        /// App名称
        /// </summary>
        [JsonProperty(PropertyName = "app_name")]
        public string app_name { get; set; }
        /// <summary>
        /// App版本.主版本.次版本.ID
        /// </summary>
        [JsonProperty(PropertyName = "app_ver")]
        public string app_ver { get; set; }
        /// <summary>
        /// 多个SSID，逗号隔开
        /// </summary>
        [JsonProperty(PropertyName = "ap_ssid")]
        public string ap_ssid { get; set; }
        /// <summary>
        /// BIN WiFi Mac地址，不带冒号，大写字母
        /// </summary>
        [JsonProperty(PropertyName = "mac")]
        public string mac { get; set; }
    }
}
