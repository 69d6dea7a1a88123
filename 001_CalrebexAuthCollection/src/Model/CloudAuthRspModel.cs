using Newtonsoft.Json;
using System.Collections.Generic;
using ElleLin;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 从授权服务器获取的授权信息
    /// </summary>
    public class CloudAuthRspModel : BaseResponse
    {
        /// <summary>
        /// 授权信息
        /// </summary>
        public AuthResult result { get; set; }
    }

    /// <summary>
    /// 授权数据
    /// </summary>
    [JsonObject("Result")]
    public class AuthResult
    {

        /// <summary>
        /// Query_SN回复的授权AccessKey
        /// </summary>
        public string accessKey { get; set; }

        /// <summary>
        /// Echoes the requestId sent in CloudAuthReqModel, used for cloud log tracking.
        /// </summary>
        public string requestId { get; set; }

        /// <summary>
        /// 新版授权返回的uuid
        /// </summary>
        public string uuid { get; set; }

        /// <summary>
        /// Query_SN回复的mac
        /// </summary>
        public string mac { get; set; }

        /// <summary>
        /// Query_SN回复的pskKey
        /// </summary>
        public string pskKey { get; set; }

        /// <summary>
        /// MQTT接口返回的银河证书
        /// </summary>
        public string certificateContent { get; set; }

        /// <summary>
        /// MQTT接口返回的银河秘钥
        /// </summary>
        public string privateKey { get; set; }

        /// <summary>
        /// MQTT证书CRC32
        /// </summary>
        public int crc32CertificateContent { get; set; }

        /// <summary>
        /// MQTT秘钥CRC32
        /// </summary>
        public int crc32PrivateKey { get; set; }

        /// <summary>
        /// 多流水线授权返回的授权信息
        /// </summary>
        public List<MacAuthModel> structMac { get; set; }
    }

    /// <summary>
    /// 带授权码mac模型
    /// </summary>
    public class MacAuthModel
    {
        /// <summary>
        /// 位置(A/B/C)
        /// </summary>
        public string macPos { get; set; }
        /// <summary>
        /// mac
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 授权码
        /// </summary>
        public string authMac { get; set; }
    }
}
