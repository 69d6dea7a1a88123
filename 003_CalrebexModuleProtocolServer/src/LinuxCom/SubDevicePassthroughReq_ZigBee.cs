namespace Calrebex.Module.ProtocolServer.LinuxCom
{
    /// <summary>
    /// ZigBee子设备透传数据指令请求
    /// </summary>
    public class SubDevicePassthroughReq_ZigBee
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
