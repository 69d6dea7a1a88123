/*
 * Paging query for package log records, where limit and offset pick the page and the string
 * properties act as filters. Unlike the other requests, it doesn't derive from BaseRequest, so it
 * has none of that base's members.
 */
using Newtonsoft.Json;

namespace ElleLin
{
    public class PackLogPageReq
    {
        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("workOrderCode")]
        public string WorkOrderCode { get; set; }

        [JsonProperty("tokenId")]
        public string TokenId { get; set; }

        [JsonProperty("parentCode")]
        public string ParentCode { get; set; }

        [JsonProperty("packageCode")]
        public string PackageCode { get; set; }

        /// <summary>
        /// AttributeValue is matched with AttributeName, which is declared below it.
        /// </summary>
        [JsonProperty("attributeValue")]
        public string AttributeValue { get; set; }

        [JsonProperty("attributeName")]
        public string AttributeName { get; set; }
    }
}
