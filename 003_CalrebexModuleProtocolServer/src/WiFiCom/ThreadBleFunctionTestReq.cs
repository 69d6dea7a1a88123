using Newtonsoft.Json;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// Threa RSSI基础请求
    /// </summary>
    public class ThreadRSSIBaseReq
    {
        /// <summary>
        /// 测试项
        /// </summary>
        [JsonProperty(PropertyName = "item")]
        public string Item { get; set; }

        /// <summary>
        /// 下限
        /// </summary>
        [JsonProperty(PropertyName = "low")]
        public int Low { get; set; }

        /// <summary>
        /// 上限
        /// </summary>
        [JsonProperty(PropertyName = "high")]
        public int High { get; set; }

        /// <summary>
        /// 超时时间
        /// </summary>
        [JsonProperty(PropertyName = "timeout")]
        public int Timeout { get; set; }
    }

    /// <summary>
    /// Thread蓝牙功能测试请求
    /// </summary>
    public class ThreadBleFunctionTestReq : ThreadRSSIBaseReq
    {
        /// <summary>
        /// 扫描蓝牙设备MAC
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Thread测试请求
    /// </summary>
    public class ThreadRSSITestReq : ThreadRSSIBaseReq
    {
        /// <summary>
        /// 设备分配Thread网络的RLOC16
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public int Value { get; set; }

        /// <summary>
        /// Dongle的MAC
        /// </summary>
        [JsonProperty(PropertyName = "dongle_mac")]
        public string Dongle_mac { get; set; }

        /// <summary>
        /// 信道
        /// </summary>
        [JsonProperty(PropertyName = "ch")]
        public int CH { get; set; }
           
    }
}
