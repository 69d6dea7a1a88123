namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// SubDevicePassthroughRsp_ZigBee
    /// </summary>
    public class SubDevicePassthroughRsp_ZigBee
    {
        /// <summary>
        /// 子设备id
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "devid")]
        public string DeviceId { get; set; }

        /// <summary>
        /// 透传数据payload长度
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "data_len")]
        public uint DataLength { get; set; }

        /// <summary>
        /// 透传数据payload
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "payload")]
        public string PayLoad { get; set; }
    }
}
