/*
 * Declares the JSON request and reply bodies for the cloud authorization steps: first
 * authorization, validation, second check and the enforceability check. Each step has a work-order
 * form and a token form. Requests derive from BaseRequest, and replies derive from BaseResponse
 * and add a typed result. No property has a JSON attribute, so Newtonsoft.Json uses the lowercase
 * property names as keys, and renaming a property changes the wire format. The uuid and accessKey
 * returned by authorization are sent back in the validation and check requests.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElleLin
{
    /// <summary>
    /// 工单授权请求
    /// </summary>
    public class AuthReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string sn { get; set; }
        public string sftVersion { get; set; }
        public string mac { get; set; }
        /// <summary>
        /// The work-order form carries requestId and stationCode; TokenAuthReq has neither, and
        /// otherwise the fields match.
        /// </summary>
        public string requestId { get; set; }
        public string stationCode { get; set; }
        public string muid { get; set; }
        public string chipId { get; set; }
    }

    /// <summary>
    /// 令牌授权请求
    /// </summary>
    public class TokenAuthReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string sn { get; set; }
        public string sftVersion { get; set; }
        public string mac { get; set; }
        public string muid { get; set; }
        public string chipId { get; set; }
    }

    public class AuthRsp : BaseResponse
    {
        public AuthRspResult result { get; set; }
    }

    public class TokenAuthRsp : BaseResponse
    {
        public AuthRspResult result { get; set; }
    }

    /// <summary>
    /// 授权结果：uuid/accessKey/mac 及可选的 psk、证书、私钥（CRC32 以有符号 int 表示）
    /// </summary>
    public class AuthRspResult
    {
        public string accessKey { get; set; }
        public string requestId { get; set; }
        public string uuid { get; set; }
        public string mac { get; set; }
        public string pskKey { get; set; }
        public string certificateContent { get; set; }
        public string privateKey { get; set; }
        /// <summary>
        /// CRC32 values are held as signed int, so values above 2147483647 read as negative; for
        /// example 0xFFFFFFFF arrives as -1. Compare by casting to uint, or compare the raw int
        /// with an int CRC.
        /// </summary>
        public int crc32CertificateContent { get; set; }
        public int crc32PrivateKey { get; set; }
        /// <summary>
        /// When the reply has no structMac key, Newtonsoft.Json leaves this list null rather than
        /// empty, so check for null before looping.
        /// </summary>
        public List<StructMacMode> structMac { get; set; }
    }

    /// <summary>
    /// 多 MAC：macPos 位置，authMac 为 "Y"/"N"
    /// </summary>
    public class StructMacMode
    {
        public string macPos { get; set; }
        public string mac { get; set; }
        public string authMac { get; set; }
    }

    /// <summary>
    /// 工单授权校验请求
    /// </summary>
    public class AuthValidateReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string uuid { get; set; }
        public string accessKey { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public string mac { get; set; }
        /// <summary>
        /// Only the work-order validate request carries requestId; AuthCheckReq keeps nodeCode but
        /// drops requestId, and the two token requests carry neither field.
        /// </summary>
        public string requestId { get; set; }
        public string nodeCode { get; set; }
        public string muid { get; set; }
        public string chipId { get; set; }
        public string wifiHotspotName { get; set; }
        public string wifiPassword { get; set; }
    }

    /// <summary>
    /// 工单二次校验请求
    /// </summary>
    public class AuthCheckReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string uuid { get; set; }
        public string accessKey { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public string mac { get; set; }
        public string nodeCode { get; set; }
        public string muid { get; set; }
        public string chipId { get; set; }
        public string wifiHotspotName { get; set; }
        public string wifiPassword { get; set; }
    }

    /// <summary>
    /// 令牌授权校验请求
    /// </summary>
    public class TokenAuthValidateReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string uuid { get; set; }
        public string accessKey { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public string mac { get; set; }
        public string muid { get; set; }
        public string chipId { get; set; }
        public string wifiHotspotName { get; set; }
        public string wifiPassword { get; set; }
    }

    /// <summary>
    /// 令牌二次校验请求
    /// </summary>
    public class TokenAuthCheckReq : BaseRequest
    {
        public string tokenId { get; set; }
        public string uuid { get; set; }
        public string accessKey { get; set; }
        public string sftVersion { get; set; }
        public string sn { get; set; }
        public string mac { get; set; }
        public string muid { get; set; }
        public string chipId { get; set; }
        public string wifiHotspotName { get; set; }
        public string wifiPassword { get; set; }
    }

    public class AuthValidateRsp : BaseResponse
    {
        /// <summary>
        /// The pass flag is nested, so a caller reads rsp.result.result after checking that rsp and
        /// rsp.result are not null.
        /// </summary>
        public AuthValidateResult result { get; set; }
    }

    public class TokenAuthValidateRsp : BaseResponse
    {
        public AuthValidateResult result { get; set; }
    }

    /// <summary>
    /// 校验结果：result 是否通过，successAmount 该令牌/工单已校验成功的数量
    /// </summary>
    public class AuthValidateResult
    {
        /// <summary>
        /// Unlike BaseResponse.success, which reports whether the call worked, this flag reports
        /// whether the device passed validation.
        /// </summary>
        public bool result { get; set; }
        public int successAmount { get; set; }
    }

    /// <summary>
    /// StringEnumConverter makes the type field serialize as the text "EFUSEID" rather than the
    /// number 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum CheckType
    {
        EFUSEID
    }

    /// <summary>
    /// 可生产性判断：brunUuid 为烧录的 efuse id
    /// </summary>
    public class AuthEnforceabilityReq : BaseRequest
    {
        public CheckType type { get; set; }
        public string brunUuid { get; set; }
        public string tokenId { get; set; }
    }

    public class AuthEnforceabilityRsp : BaseResponse
    {
        /// <summary>
        /// Here the pass flag sits directly on the reply, not inside a nested result object.
        /// </summary>
        public bool result { get; set; }
    }
}
