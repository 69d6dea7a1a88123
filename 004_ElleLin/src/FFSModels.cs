/*
 * Request and response shapes for fetching device key material: by order code and SN
 * (GetFFSInfoBySNReq), by token id (BSSGetReq, WSSGetReq) or by uuid (FFSGetReq), plus a lookup of
 * per-SN identification data by order code and SN. Each request extends BaseRequest and each
 * response extends BaseResponse, with its payload in a property named result. GetFFSInfoBySNRsp
 * and GetWssTokenRsp share FFSPINResult, while GetFFSTokenRsp returns only the serial number and
 * two uuids.
 */
namespace ElleLin
{
    public class GetFFSInfoBySNReq : BaseRequest
    {
        public string orderCode { get; set; }
        public string sn { get; set; }
    }

    public class GetFFSInfoBySNRsp : BaseResponse
    {
        public FFSPINResult result { get; set; }
    }

    /// <summary>
    /// BSS（amazonUuid、bssUuid）与 WSS 密钥组
    /// </summary>
    public class FFSPINResult
    {
        public string amazonUuid { get; set; }
        public string bssUuid { get; set; }
        public string sn { get; set; }
        public string devicePublicKey { get; set; }
        public string devicePrivateKey { get; set; }
        public string certificateFile { get; set; }
        public string manufacturerName { get; set; }
        public string deviceName { get; set; }
        public string productIndex { get; set; }
        public string deviceTypePublicKey { get; set; }
    }

    public class BSSGetReq : BaseRequest
    {
        public string tokenId { get; set; }
    }

    public class FFSGetReq : BaseRequest
    {
        public string uuid { get; set; }
    }

    public class WSSGetReq : BaseRequest
    {
        public string tokenId { get; set; }
    }

    public class GetFFSTokenRsp : BaseResponse
    {
        public FFSTokenResult result { get; set; }
    }

    public class FFSTokenResult
    {
        public string serialNumber { get; set; }
        /// <summary>
        /// This uuid is named bssAmazonUuid, but the matching field in FFSPINResult is amazonUuid,
        /// so code copying one result into the other must map the name by hand.
        /// </summary>
        public string bssAmazonUuid { get; set; }
        public string bssUuid { get; set; }
    }

    public class GetWssTokenRsp : BaseResponse
    {
        public FFSPINResult result { get; set; }
    }

    public class GetNonInductiveInfoReq : BaseRequest
    {
        public string orderCode { get; set; }
        public string sn { get; set; }
    }

    public class GetNonInductiveInfoRsp : BaseResponse
    {
        public NonInductiveInfoResult result { get; set; }
    }

    public class NonInductiveInfoResult
    {
        public string identificationValue { get; set; }
        public string channelCode { get; set; }
        public string sn { get; set; }
        public string customerProductModel { get; set; }
    }
}
