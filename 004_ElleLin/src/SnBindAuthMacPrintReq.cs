/*
 * Request carrying a work order code and authMac. CustomAttributes is typed string, so it
 * serializes as a quoted JSON string rather than a nested object, and callers must serialize it
 * themselves first.
 */
using Newtonsoft.Json;

namespace ElleLin
{
    public class SnBindAuthMacPrintReq : BaseRequest
    {
        /**
         * 工单号
         * - 必填
         */

        [JsonProperty("workOrderCode")]

        public string WorkOrderCode { get; set; }

        /**
         * 授权码
         * - 必填
         */

        [JsonProperty("authMac")]

        public string AuthMac { get; set; }

        /**
         * 自定义属性上传的属性名和属性值，json格式
         * - 可选
         */

        [JsonProperty("customAttributes")]

        public string CustomAttributes { get; set; }

    }
}
