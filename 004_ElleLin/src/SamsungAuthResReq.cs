namespace ElleLin
{
    /// <summary>
    /// Request for one device's credentials; extInfo defaults to an empty string so the field is
    /// sent even when unused.
    /// </summary>
    public class SamsungAuthResReq: BaseRequest
    {
        /// <summary>
        /// 工单号
        /// </summary>
        public string orderCode;
        /// <summary>
        /// 设备SN
        /// </summary>
        public string sn;
        /// <summary>
        /// 扩展自定义字段，目前用于标记新生成测试序列的标识,否则带空字符串,如:"{"sessionId":"123123"}"
        /// </summary>
        public string extInfo = string.Empty;
    }
}
