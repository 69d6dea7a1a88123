using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model.WifiAuthModel
{

    /// <summary>
    /// WSS环境变量下的授权使用的配置Model
    /// </summary>
    public class WssConfigModel
    {
        /// <summary>
        /// SN
        /// </summary>
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }

        /// <summary>
        /// 设备公钥
        /// </summary>
        [JsonProperty(PropertyName = "dpuk")]
        public string DevicePublicKey { get; set; }

        /// <summary>
        /// 设备私钥
        /// </summary>
        [JsonProperty(PropertyName = "dprk")]
        public string DevicePrivateKey { get; set; }

        /// <summary>
        /// 设备证书
        /// </summary>
        [JsonProperty(PropertyName = "dc")]
        public string CertificateFile { get; set; }

        /// <summary>
        /// 厂商名称
        /// </summary>
        [JsonProperty(PropertyName = "mn")]
        public string ManufacturerName { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        [JsonProperty(PropertyName = "dn")]
        public string DeviceName { get; set; }

        /// <summary>
        /// 产品唯一标识
        /// </summary>
        [JsonProperty(PropertyName = "pid")]
        public string ProductIndex { get; set; }

        /// <summary>
        /// 产品分类公钥
        /// </summary>
        [JsonProperty(PropertyName = "dtpk")]
        public string DeviceTypePublicKey { get; set; }

       
    }
}
