/*
 * Plain JSON models for a boolean test exchange. A request names the test item and may add a list
 * of string key/value pairs. The reply extends BaseRsp with an error code kept as a string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// bool测试请求
    /// </summary>
    public class BoolTestReq
    {
        /// <summary>
        /// 测试项
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }
    }

    /// <summary>
    /// 包含参数的bool测试请求
    /// </summary>
    public class BoolTestHasParasReq
    {
        /// <summary>
        /// 测试项
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        /// <summary>
        /// 其他参数
        /// </summary>
        [JsonProperty(PropertyName = "paras")]
        public List<BoolTestParasModel> Paras { get; set; }
    }

    /// <summary>
    /// bool值测试响应
    /// </summary>
    public class BoolTestRsp : BaseRsp
    {
        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty(PropertyName = "errCode")]
        public string ErrCode { get; set; }

    }

    /// <summary>
    /// 包含的参数
    /// </summary>
    public class BoolTestParasModel
    {
        /// <summary>
        /// Name of one extra parameter, sent as "key". Nothing here stops two entries in the list
        /// from using the same key.
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// Parameter value, sent as "value". It is always a string, so the caller must format
        /// numbers as text.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

    }
}
