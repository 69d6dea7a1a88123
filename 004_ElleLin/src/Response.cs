/*
 * Response types for a page of package log records, answering PackLogPageReq.
 * PackLogPageRsp.result wraps TotalCount and a Data list of PackageInfo rows. Each row records a
 * package's code, level, type, parent code and weights, along with its SN, MAC, token and work
 * order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElleLin
{
    public class PackLogPageRsp : BaseResponse
    {
        public ResultPackLogPage result { get; set; }
    }

    public class ResultPackLogPage
    {
        [JsonProperty("data")]
        public List<PackageInfo> Data { get; set; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }
    }

    public class PackageInfo
    {
        [JsonProperty("factoryCode")]
        public string FactoryCode { get; set; }

        /// <summary>
        /// GmtCreate is a long, so it holds values larger than int allows.
        /// </summary>
        [JsonProperty("gmtCreate")]
        public long GmtCreate { get; set; }

        [JsonProperty("mac")]
        public string Mac { get; set; }

        /// <summary>
        /// NetWeight and Weight are ints, so they cannot hold fractional weights.
        /// </summary>
        [JsonProperty("netWeight")]
        public int NetWeight { get; set; }

        [JsonProperty("packageCode")]
        public string PackageCode { get; set; }

        [JsonProperty("packageLevel")]
        public int PackageLevel { get; set; }

        [JsonProperty("packageType")]
        public string PackageType { get; set; }

        [JsonProperty("packageTypeDesc")]
        public string PackageTypeDesc { get; set; }

        /// <summary>
        /// ParentCode and PackageCode use the same JSON names as the matching filters in
        /// PackLogPageReq.
        /// </summary>
        [JsonProperty("parentCode")]
        public string ParentCode { get; set; }

        [JsonProperty("sn")]
        public string Sn { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("tokenId")]
        public string TokenId { get; set; }

        [JsonProperty("weight")]
        public int Weight { get; set; }

        [JsonProperty("workOrderCode")]
        public string WorkOrderCode { get; set; }
    }
}
