using Newtonsoft.Json;

namespace Calrebex.AuthCollection.Model
{
    /// <summary>
    /// 发送数据模型
    /// </summary>
    public class SendHomeKitDataModel
    {
        /// <summary>
        /// 配件名称
        /// </summary>
        [JsonProperty(PropertyName = "accessoryName")]
        public string AccessoryName { get; set; }
        /// <summary>
        /// 厂家
        /// </summary>
        [JsonProperty(PropertyName = "manufacture")]
        public string Manufacture { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }

        /// <summary>
        /// SN
        /// </summary>
        [JsonProperty(PropertyName = "sn")]
        public string Sn { get; set; }
        /// <summary>
        /// 配件UUID
        /// </summary>
        [JsonProperty(PropertyName = "uuid")]
        public string Auuid { get; set; }
        /// <summary>
        /// 配件TOKEN
        /// </summary>
        [JsonProperty(PropertyName = "token")]
        public string Atoken { get; set; }
        /// <summary>
        /// 设置码
        /// </summary>
        [JsonProperty(PropertyName = "setupCode")]
        public string SetupCode { get; set; }
        /// <summary>
        /// 设置ID
        /// </summary>
        [JsonProperty(PropertyName = "setupId")]
        public string SetupId { get; set; }
    }
}
