using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 通用数据读写回复模型
    /// </summary>
    public class UniversalDataReadAndWriteRsp
    {

        /// <summary>
        /// 返回值
        /// </summary>
        [JsonProperty(PropertyName = "ret")]
        public bool Ret { get; set; }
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
        /// <summary>
        /// CRC32
        /// </summary>
        [JsonProperty(PropertyName = "crc32")]
        public int Crc32 { get; set; }
        /// <summary>
        /// 写入值
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
