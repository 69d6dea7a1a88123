using Newtonsoft.Json;
using System;

namespace Calrebex.Module.ProtocolServer.WiFiCom
{
    /// <summary>
    /// 产测通用写入 Req
    /// </summary>
    public class ProductionGeneryWriteReq : BaseReq
    {
        /// <summary>
        /// 测试项
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        /// <summary>
        /// 写入的值
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// 产测通用读取 Req
    /// </summary>
    public class ProductionGeneryReadReq : BaseReq
    {
        /// <summary>
        /// 测试项
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// 产测通用读取 Rsp
    /// </summary>
    public class ProductionGeneryReadRsp : BaseRsp
    {
        /// <summary>
        /// 测试项
        /// </summary>
        [JsonProperty(PropertyName = "testItem")]
        public string TestItem { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// 读取的值
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
    }
}
