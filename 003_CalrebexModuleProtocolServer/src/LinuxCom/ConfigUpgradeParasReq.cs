namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// Linux固件下载前参数配置请求
    /// </summary>
    public class ConfigUpgradeParasReq
    {
        /// <summary>
        /// 动态修改波特率
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "baud")]
        public string Baud { get; set; }
        /// <summary>
        /// 固件CRC32
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "crc32")]
        public string CRC32 { get; set; }
        /// <summary>
        /// 固件大小
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "size")]
        public string Size { get; set; }
    }
}
