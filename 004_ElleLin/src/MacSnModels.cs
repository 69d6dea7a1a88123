/*
 * Shapes for paging through a work order's MAC/SN records and for reporting a device's IMEI
 * against an order and SN. QueryMacSNReqParas_2 and QueryMacSNRspParas_2 only subclass the first
 * versions and add no members, so both versions send and receive exactly the same fields.
 */
using System.Collections.Generic;

namespace ElleLin
{
    /// <summary>
    /// 按 keyType（如 "sn"）与 key 分页查询 MAC/SN 记录
    /// </summary>
    public class QueryMacSNReqParas : BaseRequest
    {
        public string orderCode { get; set; }
        public string tokenId { get; set; }
        public string keyType { get; set; }
        public string key { get; set; }
        public string printed { get; set; }
        /// <summary>
        /// offset and limit are plain ints, so they go out as 0 when the caller leaves them unset.
        /// </summary>
        public int offset { get; set; }
        public int limit { get; set; }
    }

    /// <summary>
    /// 2.0 版查询，字段同 QueryMacSNReqParas
    /// </summary>
    public class QueryMacSNReqParas_2 : QueryMacSNReqParas
    {
    }

    public class QueryMacSNRspParas : BaseResponse
    {
        public QueryMacSNResult result { get; set; }
    }

    public class QueryMacSNRspParas_2 : QueryMacSNRspParas
    {
    }

    public class QueryMacSNResult
    {
        public int totalCount { get; set; }
        public List<MacSNData> datas { get; set; }
    }

    /// <summary>
    /// mac 为逗号分隔的列表
    /// </summary>
    public class MacSNData
    {
        public string mac { get; set; }
        public string imei { get; set; }
        public string psk { get; set; }
        public string jdSecretKey { get; set; }
        /// <summary>
        /// macMap splits the addresses into public_mac and private_mac lists; like macMap itself,
        /// each list stays null unless it is set.
        /// </summary>
        public MacMapModel macMap { get; set; }
    }

    public class MacMapModel
    {
        public List<string> public_mac { get; set; }
        public List<string> private_mac { get; set; }
    }

    public class ReportIMEIReq : BaseRequest
    {
        public string orderCode { get; set; }
        public string sn { get; set; }
        public string imei { get; set; }
    }

    public class ReportIMEIRsp : BaseResponse
    {
    }
}
