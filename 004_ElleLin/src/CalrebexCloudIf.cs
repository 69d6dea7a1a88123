/*
 * A static client for the cloud's HTTP JSON API. Every public call goes through Post, which builds
 * the URL from BaseUrl, the API name and a version query. Post serializes the request with
 * Newtonsoft.Json, sends it as a POST and parses the reply into the requested type. UserLogin
 * should run first: on success it stores SessionToken, which Post attaches as a header to every
 * later call. SessionToken, BaseUrl and SftVersion are static, so they are shared by all callers
 * in the process.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace ElleLin
{
    /// <summary>
    /// 云端接口：每个调用为 POST {BaseUrl}/api/{接口名}?version={版本}，请求体为 JSON，
    /// 应答为 {success, errorCode, errorMsg, t, status, result}。
    /// 网络失败（连不上、超时、应答无法解析）一律返回 null，调用方据此提示“检查网络”；从不抛出异常。
    /// </summary>
    public static class CalrebexCloudIf
    {
        /// <summary>
        /// 云端地址：环境变量 CALREBEX_CLOUD_URL，未设置时为本机云端替身的地址
        /// </summary>
        public static string BaseUrl { get; set; } =
            Environment.GetEnvironmentVariable("CALREBEX_CLOUD_URL") ?? "http://127.0.0.1:18080";

        /// <summary>
        /// 请求超时（毫秒）
        /// </summary>
        private const int TimeoutMs = 15000;

        /// <summary>
        /// 上报给云端的软件版本
        /// </summary>
        public static string SftVersion { get; set; } = typeof(CalrebexCloudIf).Assembly.GetName().Version.ToString();

        /// <summary>
        /// UserLogin 成功后保存的会话，随后每个请求都带上（进程内共享）
        /// </summary>
        public static string SessionToken { get; private set; }

        /// <summary>
        /// Catches every exception inside, so callers see null for any connection, HTTP, timeout or
        /// parse failure and must null-check before reading fields.
        /// </summary>
        private static TRsp Post<TRsp>(string api, string version, object req) where TRsp : class
        {
            try
            {
                // TrimEnd keeps a trailing slash in BaseUrl from doubling, and a null version
                // becomes "1.0". For example, api "Auth" with version "1.0" yields BaseUrl +
                // "/api/Auth?version=1.0". The version is URL-escaped.
                var http = (HttpWebRequest)WebRequest.Create(BaseUrl.TrimEnd('/') + "/api/" + api + "?version=" + Uri.EscapeDataString(version ?? "1.0"));
                http.Method = "POST";
                http.ContentType = "application/json; charset=utf-8";
                // Timeout bounds GetRequestStream and GetResponse, and ReadWriteTimeout bounds the
                // stream reads and writes; each is 15000 ms.
                http.Timeout = TimeoutMs;
                http.ReadWriteTimeout = TimeoutMs;
                // The header is added only once a login has stored a token, so calls made before
                // UserLogin go out without it.
                if (!string.IsNullOrEmpty(SessionToken))
                {
                    http.Headers["X-Session-Token"] = SessionToken;
                }
                // A null request serializes to the JSON text null, so the body is never empty.
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
                using (Stream s = http.GetRequestStream())
                {
                    // The body must be fully written and the stream closed before GetResponse,
                    // which the using block ensures.
                    s.Write(body, 0, body.Length);
                }
                // GetResponse throws a WebException for non-success HTTP statuses, so such replies
                // end in the catch as null rather than being parsed.
                using (WebResponse rsp = http.GetResponse())
                using (var reader = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                {
                    // An empty reply body deserializes to null, which callers see the same way as
                    // a network failure.
                    return JsonConvert.DeserializeObject<TRsp>(reader.ReadToEnd());
                }
            }
            catch (Exception)
            {
                // Every failure is mapped to null here, and the exception detail is discarded.
                return null;
            }
        }

        public static UserLoginRsp UserLogin(UserLoginReqParas req, string version = "1.0")
        {
            // Login goes through the same Post as every other call, so a network failure returns
            // null and leaves any earlier SessionToken in place.
            var rsp = Post<UserLoginRsp>("UserLogin", version, req);
            if (rsp != null && rsp.success)
            {
                // The token is replaced only when the server reports success; a failed login keeps
                // the previous session.
                SessionToken = rsp.result;
            }
            return rsp;
        }

        /// <summary>
        /// Each one-line method below just pairs an API name with its request and reply types and
        /// forwards to Post, so all of them share Post's null-on-failure rule.
        /// </summary>
        public static GetTokenInfoRspParas GetTokenInfo(GetTokenInfoReqParas req, string version = "1.0") => Post<GetTokenInfoRspParas>("GetTokenInfo", version, req);
        public static TokenAuthRsp TokenAuth(TokenAuthReq req, string version = "1.0") => Post<TokenAuthRsp>("TokenAuth", version, req);
        public static AuthRsp Auth(AuthReq req, string version = "1.0") => Post<AuthRsp>("Auth", version, req);
        public static AuthValidateRsp AuthValidate(AuthValidateReq req, string version = "1.0") => Post<AuthValidateRsp>("AuthValidate", version, req);
        /// <summary>
        /// Both check calls, AuthCheckNew and TokenAuthCheckNew, parse into AuthValidateRsp, while
        /// TokenAuthValidate has its own reply type with the same result shape.
        /// </summary>
        public static AuthValidateRsp AuthCheckNew(AuthCheckReq req, string version = "1.0") => Post<AuthValidateRsp>("AuthCheckNew", version, req);
        public static TokenAuthValidateRsp TokenAuthValidate(TokenAuthValidateReq req, string version = "1.0") => Post<TokenAuthValidateRsp>("TokenAuthValidate", version, req);
        public static AuthValidateRsp TokenAuthCheckNew(TokenAuthCheckReq req, string version = "1.0") => Post<AuthValidateRsp>("TokenAuthCheckNew", version, req);
        public static GetWorkOrderByTokenIdRspParas GetWorkOrderByTokenId(GetWorkOrderByTokenIdReqParas req, string version = "1.0") => Post<GetWorkOrderByTokenIdRspParas>("GetWorkOrderByTokenId", version, req);
        /// <summary>
        /// The two QueryMacSN overloads post to the same API name, and the compile-time request
        /// type alone decides which reply class the JSON is parsed into.
        /// </summary>
        public static QueryMacSNRspParas QueryMacSN(QueryMacSNReqParas req, string version = "1.0") => Post<QueryMacSNRspParas>("QueryMacSN", version, req);
        public static QueryMacSNRspParas_2 QueryMacSN(QueryMacSNReqParas_2 req, string version = "1.0") => Post<QueryMacSNRspParas_2>("QueryMacSN", version, req);
        public static ShortLinkByUuidRsp GetShortLinkByUuid(ShortLinkByUuidReq req, string version = "1.0") => Post<ShortLinkByUuidRsp>("GetShortLinkByUuid", version, req);
        public static LabelPrintInfoRsp GetLabelPrintInfo(LabelPrintInfoReq req, string version = "1.0") => Post<LabelPrintInfoRsp>("GetLabelPrintInfo", version, req);
        public static FindmyDataBySnRspParas GetFindmyDataBySn(FindmyDataBySnReqParas req, string version = "1.0") => Post<FindmyDataBySnRspParas>("GetFindmyDataBySn", version, req);
        public static FindmyDataByUuidRspParas GetFindmyDataByUuid(FindmyDataByUuidReqParas req, string version = "1.0") => Post<FindmyDataByUuidRspParas>("GetFindmyDataByUuid", version, req);
        public static FindmyAtokenUsedRspParas ReportFindmyAtokenUsed(FindmyAtokenUsedReqParas req, string version = "1.0") => Post<FindmyAtokenUsedRspParas>("ReportFindmyAtokenUsed", version, req);
        public static GetFFSInfoBySNRsp GetFFSInfo(GetFFSInfoBySNReq req, string version = "1.0") => Post<GetFFSInfoBySNRsp>("GetFFSInfo", version, req);
        public static GetFFSTokenRsp TokenBSSGet(BSSGetReq req, string version = "1.0") => Post<GetFFSTokenRsp>("TokenBSSGet", version, req);
        public static GetFFSTokenRsp TokenFFSGet(FFSGetReq req, string version = "1.0") => Post<GetFFSTokenRsp>("TokenFFSGet", version, req);
        public static GetWssTokenRsp TokenWSSGet(WSSGetReq req, string version = "1.0") => Post<GetWssTokenRsp>("TokenWSSGet", version, req);
        public static GetNonInductiveInfoRsp GetNonInductiveInfo(GetNonInductiveInfoReq req, string version = "1.0") => Post<GetNonInductiveInfoRsp>("GetNonInductiveInfo", version, req);
        public static AuthEnforceabilityRsp CheckAuthEnforceability(AuthEnforceabilityReq req, string version = "1.0") => Post<AuthEnforceabilityRsp>("CheckAuthEnforceability", version, req);
        public static ProductionInfoDetailRsp GetProductionInfoDetail(ProductionInfoDetailReq req, string version = "1.0") => Post<ProductionInfoDetailRsp>("GetProductionInfoDetail", version, req);
        /// <summary>
        /// The method and API name both read GetGetBleMeshSign, so the server is called with
        /// exactly that name.
        /// </summary>
        public static GetBleMeshSignRspParas GetGetBleMeshSign(GetBleMeshSignReqParas req, string version = "1.0") => Post<GetBleMeshSignRspParas>("GetGetBleMeshSign", version, req);
        public static GetModuleSignRspParas GetModuleSign(GetModuleSignReqParas req, string version = "1.0") => Post<GetModuleSignRspParas>("GetModuleSign", version, req);
        public static QueryWorkOrderSupportHomekitRsp QueryWorkOrderSupportHomekit(QueryWorkOrderSupportHomekitReq req, string version = "1.0") => Post<QueryWorkOrderSupportHomekitRsp>("QueryWorkOrderSupportHomekit", version, req);
        public static GetHomeKitDataRsp GetHomeKitData(GetHomeKitDataReq req, string version = "1.0") => Post<GetHomeKitDataRsp>("GetHomeKitData", version, req);
        public static GetHomeKitDataRsp GetHomeKitDataByUuid(GetHomeKitDataByUuidReq req, string version = "1.0") => Post<GetHomeKitDataRsp>("GetHomeKitDataByUuid", version, req);
        public static ReportHomekitDataUsedRsp ReportHomekitDataUsed(ReportHomekitDataUsedReq req, string version = "1.0") => Post<ReportHomekitDataUsedRsp>("ReportHomekitDataUsed", version, req);
        public static DeviceAuthResAssignRsp GetDeviceAuthResAssign(DeviceAuthResAssignReq req, string version = "1.0") => Post<DeviceAuthResAssignRsp>("GetDeviceAuthResAssign", version, req);
        public static GetErrorCodeInfoRsp GetErrorCodeInfo(GetErrorCodeInfoReq req, string version = "1.0") => Post<GetErrorCodeInfoRsp>("GetErrorCodeInfo", version, req);
        public static ReportIMEIRsp ReportIMEI(ReportIMEIReq req, string version = "1.0") => Post<ReportIMEIRsp>("ReportIMEI", version, req);
        public static HPRsp GetHotSpotPin(HPReq req, string version = "1.0") => Post<HPRsp>("GetHotSpotPin", version, req);
        public static TokenSnRsp TokenSnAssign(TokenSnReq req, string version = "1.0") => Post<TokenSnRsp>("TokenSnAssign", version, req);
        public static DeviceCertificateByUuidRsp GetDeviceCertificateByUuid(DeviceCertificateByUuidReq req, string version = "1.0") => Post<DeviceCertificateByUuidRsp>("GetDeviceCertificateByUuid", version, req);
        public static GetSweeperSignRspParas GetSweeperSign(GetSweeperSignReqParas req, string version = "1.0") => Post<GetSweeperSignRspParas>("GetSweeperSign", version, req);
        public static GetResByInstructionRsq GetResByInstruction(GetResByInstructionReq req, string version = "1.0") => Post<GetResByInstructionRsq>("GetResByInstruction", version, req);

        /// <summary>
        /// 按接口名调用（api 如 "s.pt.dev.production.token.auth"）；req 可为 dynamic 对象
        /// </summary>
        public static TRsp CallRemoteInterfaceV1<TReq, TRsp>(TReq req, string api, string version = "1.0") where TRsp : class => Post<TRsp>(api, version, req);

        /// <summary>
        /// Behaves the same as CallRemoteInterfaceV1. TReq only fixes the compile-time type; Post
        /// serializes the request by its run-time type, so a dynamic or anonymous object works.
        /// </summary>
        public static TRsp CallRemoteInterface<TReq, TRsp>(TReq req, string api, string version = "1.0") where TRsp : class => Post<TRsp>(api, version, req);
    }
}
