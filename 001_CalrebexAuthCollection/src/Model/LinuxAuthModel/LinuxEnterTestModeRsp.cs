using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Model.LinuxAuthModel
{
    /// <summary>
    /// Linux通用授权 进入授权模式返回数据模型
    /// </summary>
    public class LinuxEnterTestModeRsp
    {
        /// <summary>
        /// 通信协议
        /// </summary>
        [JsonProperty(PropertyName = "comProtocol")]
        public string ComProtocol { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        [JsonProperty(PropertyName = "deviceType")]
        public string DeviceType { get; set; }

        /// <summary>
        /// 写MAC
        /// </summary>
        [JsonProperty(PropertyName = "writeMac")]
        public bool WriteMac { get; set; }

        /// <summary>
        /// 写秘钥
        /// </summary>
        [JsonProperty(PropertyName = "writePskKey")]
        public bool WritePskKey { get; set; }

        /// <summary>
        /// 授权认证类型 0=MFI 1=NXP 2=微芯 3=新MFI 4=NRF 5=MTK
        /// </summary>
        [JsonProperty(PropertyName = "homekitType")]
        public string HomekitType { get; set; }

        /// <summary>
        /// 固件写签名
        /// </summary>
        [JsonProperty(PropertyName = "writeFirmwareKey")]
        public string WriteFirmwareKey { get; set; }

        /// <summary>
        /// 是否支持ss标志
        /// </summary>
        [JsonProperty(PropertyName = "SL")]
        public string SL { get; set; }

        /// <summary>
        /// 是否本地签名授权
        /// </summary>
        [JsonProperty(PropertyName = "localAuthSign")]
        public bool LocalAuthSign { get; set; }
    }
}
