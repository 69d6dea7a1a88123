/*
 * Request and response shapes for two device-data pools: Findmy data, fetched by SN or by uuid
 * into the same result type, and HomeKit data, fetched by SN or by uuid into HomeKitDataResult.
 * Each pool has a report request that tells the server the data was used, naming it by sn or uuid
 * together with auuid (and atoken for HomeKit). Both report responses add nothing to BaseResponse.
 * QueryWorkOrderSupportHomekitReq asks whether a work order supports HomeKit and gets a bool back.
 */
namespace ElleLin
{
    public class FindmyDataBySnReqParas : BaseRequest
    {
        public string sn { get; set; }
    }

    public class FindmyDataByUuidReqParas : BaseRequest
    {
        public string uuid { get; set; }
    }

    public class FindmyDataBySnRspParas : BaseResponse
    {
        public FindmyDataResult result { get; set; }
    }

    public class FindmyDataByUuidRspParas : BaseResponse
    {
        public FindmyDataResult result { get; set; }
    }

    /// <summary>
    /// Find My 数据（按 SN 或 UUID 取得的结果相同）
    /// </summary>
    public class FindmyDataResult
    {
        public string ppid { get; set; }
        public string productNumber { get; set; }
        public string productData { get; set; }
        public string productGroup { get; set; }
        public string serverEncryptionKey { get; set; }
        public string signatureVerificationKey { get; set; }
        public string uid { get; set; }
        public string auuid { get; set; }
        public string atoken { get; set; }
    }

    /// <summary>
    /// 上报 Find My atoken 已使用（1.0 按 sn，2.0 按 uuid）
    /// </summary>
    public class FindmyAtokenUsedReqParas : BaseRequest
    {
        public string sn { get; set; }
        public string uuid { get; set; }
        public string auuid { get; set; }
    }

    public class FindmyAtokenUsedRspParas : BaseResponse
    {
    }

    public class QueryWorkOrderSupportHomekitReq : BaseRequest
    {
        public string orderCode { get; set; }
    }

    public class QueryWorkOrderSupportHomekitRsp : BaseResponse
    {
        /// <summary>
        /// An unset result stays false, the default for bool, so a reply that lacks this field
        /// reads as not supported.
        /// </summary>
        public bool result { get; set; }
    }

    public class GetHomeKitDataReq : BaseRequest
    {
        public string sn { get; set; }
    }

    public class GetHomeKitDataByUuidReq : BaseRequest
    {
        public string uuid { get; set; }
    }

    public class GetHomeKitDataRsp : BaseResponse
    {
        public HomeKitDataResult result { get; set; }
    }

    /// <summary>
    /// HomeKit 数据；fileUrl/md5 为 Linux 模组下载的数据文件
    /// </summary>
    public class HomeKitDataResult
    {
        public string accessoryName { get; set; }
        public string manufacture { get; set; }
        public string model { get; set; }
        /// <summary>
        /// ReportHomekitDataUsedReq repeats the auuid and atoken field names, so the values from
        /// this result can be copied into that report unchanged.
        /// </summary>
        public string auuid { get; set; }
        public string atoken { get; set; }
        public string setupSalt { get; set; }
        public string setupVerify { get; set; }
        public string setupId { get; set; }
        public string productData { get; set; }
        public string setupCode { get; set; }
        public string fileUrl { get; set; }
        public string md5 { get; set; }
    }

    /// <summary>
    /// 上报 HomeKit 数据已使用（1.0 按 sn，2.0 另带 uuid）
    /// </summary>
    public class ReportHomekitDataUsedReq : BaseRequest
    {
        public string sn { get; set; }
        public string uuid { get; set; }
        public string auuid { get; set; }
        public string atoken { get; set; }
    }

    public class ReportHomekitDataUsedRsp : BaseResponse
    {
    }
}
