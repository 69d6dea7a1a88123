/*
 * Paging request built from limit, offset and a work order filter. The JsonProperty attributes fix
 * the lowercase JSON names, and Printed is a string rather than a bool.
 */
using Newtonsoft.Json;

namespace ElleLin
{
    public class GetSnBindAuthPageReq : BaseRequest
    {
        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("workOrderCode")]
        public string WorkOrderCode { get; set; }

        [JsonProperty("printed")]
        public string Printed { get; set; }

    }
}
