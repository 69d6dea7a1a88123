using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 发送FindMy数据模型
    /// </summary>
    public class SendFindMyDataModel
    {

        /// <summary>
        /// PPID
        /// </summary>
        [JsonProperty(PropertyName = "ppid")]
        public string Ppid { get; set; }
        /// <summary>
        /// 产品编号
        /// </summary>
        [JsonProperty(PropertyName = "productNumber")]
        public string ProductNumber { get; set; }
        /// <summary>
        /// 产品数据
        /// </summary>
        [JsonProperty(PropertyName = "productData")]
        public string ProductData { get; set; }
        /// <summary>
        /// 产品组
        /// </summary>
        [JsonProperty(PropertyName = "productGroup")]
        public string ProductGroup { get; set; }
        /// <summary>
        /// 服务器端加密密钥
        /// </summary>
        [JsonProperty(PropertyName = "serverEncryptionKey")]
        public string ServerEncryptionKey { get; set; }
        /// <summary>
        /// 签名校验密钥
        /// </summary>
        [JsonProperty(PropertyName = "signatureVerificationKey")]
        public string SignatureVerificationKey { get; set; }
        /// <summary>
        /// UID
        /// </summary>
        [JsonProperty(PropertyName = "uid")]
        public string Uid { get; set; }

        /// <summary>
        /// 认证8
        /// </summary>
        [JsonProperty(PropertyName = "auuid")]
        public string Auuid { get; set; }

        /// <summary>
        /// 认证9
        /// </summary>
        [JsonProperty(PropertyName = "atoken")]
        public string Atoken { get; set; }
    }
}
