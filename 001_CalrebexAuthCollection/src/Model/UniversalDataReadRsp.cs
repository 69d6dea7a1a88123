using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 通用数据读回复模型
    /// </summary>
    public class UniversalDataReadRsp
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
        /// <summary>
        /// 读取的数据
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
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
}
