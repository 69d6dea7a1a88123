/*
 * Shapes for getting a device's pairing short link, either from a uuid and token id or through a
 * label-print query whose type says whether value holds a uuid or a short URL; both replies carry
 * ShortLinkResult. The two enums supply the allowed type and feature code names, and
 * LabelPrintShortUrlFeatureExtParam is one shape an extParam can take.
 */
namespace ElleLin
{
    /// <summary>
    /// UUID + TokenId 取配网短链
    /// </summary>
    public class ShortLinkByUuidReq : BaseRequest
    {
        public string uuid { get; set; }
        public string tokenId { get; set; }
    }

    public class ShortLinkByUuidRsp : BaseResponse
    {
        public ShortLinkResult result { get; set; }
    }

    public class ShortLinkResult
    {
        public string shortUrl { get; set; }
        public string deviceCode { get; set; }
        public string uuid { get; set; }
    }

    /// <summary>
    /// type 为 LabelPrintInfoType 的名称；features 为 LabelPrintInfoFeaturesModel 列表的 JSON 文本
    /// </summary>
    public class LabelPrintInfoReq : BaseRequest
    {
        public string type { get; set; }
        public string value { get; set; }
        public string features { get; set; }
    }

    public class LabelPrintInfoRsp : BaseResponse
    {
        public ShortLinkResult result { get; set; }
    }

    public class LabelPrintInfoFeaturesModel
    {
        public string code { get; set; }
        /// <summary>
        /// extParam is typed object so that each feature code can carry its own parameter shape,
        /// such as LabelPrintShortUrlFeatureExtParam for pairingLink.
        /// </summary>
        public object extParam { get; set; }
    }

    public class LabelPrintShortUrlFeatureExtParam
    {
        public string appId { get; set; }
        public bool saasNetwork { get; set; }
    }

    public enum LabelPrintInfoFeatureCode
    {
        pairingLink
    }

    public enum LabelPrintInfoType
    {
        uuid,
        shortUrl
    }
}
