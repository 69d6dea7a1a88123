/*
 * Request and response shapes for cloud calls: FFS order config and FFS certificate data by SN,
 * telecom support and resource lookup, and key checking by uuid. Response types extend
 * BaseResponse and add a result payload. Request types extend BaseRequest.
 */
using System.Collections.Generic;
using ElleLin;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Calrebex.AuthCollection.Model.CloudModel
{
    /// <summary>
    /// s.pt.dev.production.getFfsOrderConfig 应答
    /// </summary>
    public class SupportFFSRsp : BaseResponse
    {
        public SupportFFSResult result { get; set; }
    }

    /// <summary>
    /// needFFS 为 "1" 表示工单需写入 FFS
    /// </summary>
    public class SupportFFSResult
    {
        /// <summary>
        /// Both are strings as sent by the cloud; needFFS is compared as text, not parsed as a
        /// bool.
        /// </summary>
        public string needFFS { get; set; }
        public string ffsPID { get; set; }
    }

    /// <summary>
    /// s.pt.production.getFfsBySn 应答
    /// </summary>
    public class GetFFSInfoRsp : BaseResponse
    {
        /// <summary>
        /// Maps the lower-case JSON key onto a Pascal-case property; the other models match JSON
        /// names directly.
        /// </summary>
        [JsonProperty("result")]
        public FFSInfoResult Result { get; set; }
    }

    public class FFSInfoResult
    {
        public CertificateFileModel certificateFile { get; set; }
        public string pin { get; set; }
        public string privateKeyData { get; set; }
        public string sn { get; set; }
        public string yubiKeyPublicKeyData { get; set; }
    }

    /// <summary>
    /// 证书文件的下载地址、MD5 与大小（字节）
    /// </summary>
    public class CertificateFileModel
    {
        public string url { get; set; }
        public string md5 { get; set; }
        /// <summary>
        /// Used as a byte count for checking the downloaded certificate's length.
        /// </summary>
        public int size { get; set; }
    }

    public class TelecomSupportByOrderReq : BaseRequest
    {
        public string OrderCode { get; set; }
    }

    public class TelecomSupportByOrderRsq : BaseResponse
    {
        public bool result { get; set; }
    }

    public class TelecomResInfoReq : BaseRequest
    {
        public string Sn { get; set; }
    }

    public class TelecomResinfoRsp : BaseResponse
    {
        public TelecomResInfoModel result { get; set; }
    }

    /// <summary>
    /// 电信三元组文本
    /// </summary>
    public class TelecomResInfoModel
    {
        public string TelecomInfo { get; set; }
    }

    /// <summary>
    /// s.pt.dev.production.key.check：按 uuid 校验模组中的密钥
    /// </summary>
    public class KeyCheckReq : BaseRequest
    {
        public string uuid { get; set; }
        public List<KeysItem> keys { get; set; }
    }

    public class KeysItem
    {
        public KeyType type { get; set; }
        public string val { get; set; }
    }

    /// <summary>
    /// Serialised as member names, so PSK and psk go out as different strings and must stay
    /// separate members.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum KeyType
    {
        PSK,
        psk,
        chipsl
    }

    /// <summary>
    /// Empty bodies carry only the base request/response fields.
    /// </summary>
    public class GetTokenMacRuleRequest : BaseRequest
    {
    }

    public class GetTokenMacRuleResponse : BaseResponse
    {
    }
}
