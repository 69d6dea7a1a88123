/*
 * Response for one page of SN binding records. Result holds totalCount and a data list of rows,
 * and each row carries sn, attachSn, mac, uuid and printedTime. TotalCount is stored apart from
 * data.Count, so the two can differ.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ElleLin
{
    public class GetSnBindAuthPageRsp : BaseResponse
    {
        public GetSnBindAuthPageRspResult result;
    }

    /// <summary>
    /// These properties carry no JsonProperty, so under default member-name mapping their lowercase
    /// names are their JSON names.
    /// </summary>
    public class GetSnBindAuthPageRspResult
    {
        /*
         * 记录个数
         */
        public int totalCount { get; set; }

        /*
         * 记录值
         */
        public List<GetSnBindAuthPageRspResultData> data { get; set; }
    }

    public class GetSnBindAuthPageRspResultData
    {
        [JsonProperty("attachSn")]

        public string AttachSn { get; set; }

        [JsonProperty("mac")]

        public string Mac { get; set; }

        [JsonProperty("printedTime")]

        public long PrintedTime { get; set; }

        [JsonProperty("sn")]

        public string Sn { get; set; }

        [JsonProperty("uuid")]

        public string Uuid { get; set; }
    }

}
