/*
 * Calls CalrebexCloudIf directly against the fixture's cloud. The tests cover login and the
 * session it leaves for token info, a refused password, issuing a uuid through TokenAuth, pairing
 * short links, and short URLs created and looked up through GetLabelPrintInfo. A final test checks
 * that every call returns null when nothing answers at the base URL. BaseUrl and the session are
 * process-wide, so tests that need the session log in themselves, and the unreachable test
 * restores BaseUrl in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ElleLin;
using Newtonsoft.Json;
using Xunit;

namespace Calrebex.Tests
{
    [Collection("cloud")]
    public class CloudTests
    {
        // The demo's placeholder account and token (AuthCollectionExample._userName, _password, _tokenID).
        private const string UserName = "your_userName", Password = "your_password", TokenId = "your_tokenID";

        /// <summary>
        /// Kept only to restore the fixture cloud's BaseUrl after the unreachable test.
        /// </summary>
        private readonly CloudFixture fixture;

        public CloudTests(CloudFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// A null response counts as a failed login, the same as success=false.
        /// </summary>
        private static bool TryLogin()
        {
            var rsp = CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = UserName, password = Password }, "1.0");
            return rsp != null && rsp.success;
        }

        /// <summary>
        /// Logs in first so TokenAuth runs with a session. The fixed MAC and an empty SN are enough
        /// for the cloud to issue a uuid for the token.
        /// </summary>
        private static string IssueUuid()
        {
            Assert.True(TryLogin());
            return CalrebexCloudIf.TokenAuth(new TokenAuthReq { tokenId = TokenId, mac = "BC234C", sn = "" }, "1.0").result.uuid;
        }

        /// <summary>The features JSON as ShortLinkExample.DemonstrateCreateShortUrlByUuid builds it.</summary>
        private static LabelPrintInfoRsp CreateShortUrl(string uuid, string appId) => CalrebexCloudIf.GetLabelPrintInfo(new LabelPrintInfoReq
        {
            type = LabelPrintInfoType.uuid.ToString(),
            value = uuid,
            features = JsonConvert.SerializeObject(new List<LabelPrintInfoFeaturesModel>
            {
                new LabelPrintInfoFeaturesModel
                {
                    // features is a JSON string holding one pairingLink feature. Its appId is what
                    // binds the short URL to an app, as ShortUrlOfAUuidIsBoundToItsAppId shows.
                    code = LabelPrintInfoFeatureCode.pairingLink.ToString(),
                    extParam = new LabelPrintShortUrlFeatureExtParam { appId = appId, saasNetwork = false }
                }
            })
        }, "1.0");

        [Fact]
        public void LoginKeepsTheSessionForTheTokenInfo()
        {
            Assert.True(TryLogin());
            // Token info uses version "2.0" and must return the same token id after login.
            var token = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = TokenId }, "2.0");
            Assert.True(token.success);
            Assert.Equal(TokenId, token.result.id);
        }

        [Fact]
        public void LoginWithAWrongPasswordIsRefused()
        {
            var rsp = CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = UserName, password = "wrong" }, "1.0");
            Assert.False(rsp.success);
            // A wrong password yields success=false with this error code, not a null response.
            Assert.Equal("user_password_error", rsp.errorCode);
        }

        [Fact]
        public void PairingShortLinkOfAUuidIsCreatedOnceAndFoundAgain()
        {
            string uuid = IssueUuid();
            var req = new ShortLinkByUuidReq { uuid = uuid, tokenId = TokenId };
            var first = CalrebexCloudIf.GetShortLinkByUuid(req, "1.0");
            Assert.True(first.success);
            Assert.Equal(uuid, first.result.uuid);
            // Asking twice for the same uuid returns the same shortUrl, so the link is created
            // once and then found.
            Assert.Equal(first.result.shortUrl, CalrebexCloudIf.GetShortLinkByUuid(req, "1.0").result.shortUrl);
        }

        [Fact]
        public void ShortUrlOfAUuidIsBoundToItsAppId()
        {
            string uuid = IssueUuid();
            var created = CreateShortUrl(uuid, "app-one");
            Assert.True(created.success);
            Assert.False(string.IsNullOrEmpty(created.result.shortUrl));
            // The same uuid with a different appId is refused with short_url_different_appid.
            var other = CreateShortUrl(uuid, "app-two");
            Assert.False(other.success);
            Assert.Equal("short_url_different_appid", other.errorCode);
        }

        [Fact]
        public void ShortUrlLeadsBackToItsRecord()
        {
            string uuid = IssueUuid();
            var created = CreateShortUrl(uuid, "app-one");
            // Looking up by type shortUrl with the created URL returns the same uuid and device
            // code.
            var found = CalrebexCloudIf.GetLabelPrintInfo(new LabelPrintInfoReq { type = LabelPrintInfoType.shortUrl.ToString(), value = created.result.shortUrl }, "1.0");
            Assert.True(found.success);
            Assert.Equal(uuid, found.result.uuid);
            Assert.Equal(created.result.deviceCode, found.result.deviceCode);
        }

        [Fact]
        public void EveryCallReturnsNullWhenTheCloudIsUnreachable()
        {
            // Binding to port 0 gets a free port, which is released at once, so requests to it
            // find no server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int deadPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            CalrebexCloudIf.BaseUrl = "http://127.0.0.1:" + deadPort;
            try
            {
                // Calls every public static method declared on CalrebexCloudIf. IsSpecialName
                // leaves out the BaseUrl property accessors.
                foreach (var method in typeof(CalrebexCloudIf).GetMethods().Where(m => m.IsStatic && !m.IsSpecialName && m.DeclaringType == typeof(CalrebexCloudIf)))
                {
                    // Generic methods are closed over object and BaseResponse so that they can be
                    // invoked.
                    var call = method.IsGenericMethodDefinition ? method.MakeGenericMethod(typeof(object), typeof(BaseResponse)) : method;
                    // String parameters get "1.0" as the version. Every other parameter is created
                    // through Activator, so each request type needs a parameterless constructor.
                    var args = call.GetParameters().Select(p => p.ParameterType == typeof(string) ? "1.0" : Activator.CreateInstance(p.ParameterType)).ToArray();
                    Assert.Null(call.Invoke(null, args));
                }
            }
            finally
            {
                // Restored in finally so that later tests in the collection reach the cloud again.
                CalrebexCloudIf.BaseUrl = fixture.Cloud.BaseUrl;
            }
        }
    }
}
