using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 获取公钥回复模型
    /// </summary>
    public class PublicKeyRsp
    {

        /// <summary>
        /// 返回值
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
        /// <summary>
        /// 读取的数据
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
        /// <summary>
        /// Key
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }
        ///<summary>
        ///错误码
        /// </summary>
        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }
        ///<summary>
        ///错误信息
        /// </summary>
        [JsonProperty(PropertyName = "errMsg")]
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// 公钥回复模型
    /// </summary>
    public class PublicKeyValue
    {

        /// <summary>
        /// Matter公钥
        /// </summary>
        [JsonProperty(PropertyName = "publicKeyMatter")]
        public string  publicKeyMatter { get; set; }= string.Empty;
         /// <summary>
         /// Matter公钥CRC
         /// </summary>
         [JsonProperty(PropertyName = "crc32PublicKeyMatter")]
        public int  crc32PublicKeyMatter { get; set; }=0;

        /// <summary>
        /// Mqtls公钥
        /// </summary>
        [JsonProperty(PropertyName = "publicKeyMtls")]
        public string publicKeyMtls { get; set; } = string.Empty;
        /// <summary>
        /// Mqtls公钥CRC
        /// </summary>
        [JsonProperty(PropertyName = "crc32PublicKeyMtls")]
        public int crc32PublicKeyMtls { get; set; }=0;

    }
}
