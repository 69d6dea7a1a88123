/*
 * Drives the Wi-Fi token and order entry points of AuthCollection against a ModuleLink port, then
 * compares what the module holds with what the shared CloudFixture recorded. Token and Order build
 * the AuthInfoModel a caller passes. NewToken clones an existing token with new instructions, and
 * Issued and Validated read the cloud's authorization records back. Each test opens a ModuleLink
 * with DeviceSettings, hands its PortName to an auth or second-check call, and asserts on
 * link.State and on Cloud.Data. Tests share one cloud through the "cloud" collection, so tokens
 * such as tk-wifi collect authorizations from several tests while each test uses MACs of its own.
 */
using System.Collections.Generic;
using System.Linq;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.Model;
using Calrebex.Stubs;
using ElleLin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrebex.Tests
{
    /// <summary>
    /// Wi-Fi authorization and second check through AuthCollection (WifiAuth, WifiTokenAuth, WifiSecondCheck,
    /// WifiTokenSecondCheck) against the module stand-in on a pty and the cloud stand-in.
    /// </summary>
    [Collection("cloud")]
    public class WifiTests
    {
        /// <summary>
        /// Supplied by xUnit for the "cloud" collection; its Cloud.Data holds the tokens, auths,
        /// orders and assigned resource pools that the assertions read.
        /// </summary>
        private readonly CloudFixture fixture;

        public WifiTests(CloudFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>What a token caller passes: the token info from GetTokenInfo "2.0" (AuthCollectionExample.DemonstrateWifiAuthToken).</summary>
        internal static AuthInfoModel Token(string tokenId, string sn = "", bool fingerprint = false)
        {
            // The token info is fetched from the cloud (interface "2.0") when Token is called, so
            // the token must already exist there; a cloned token must go through NewToken first.
            var info = new AuthInfoModel
            {
                cloudAuthReq = new CloudAuthReqModel { sftVersion = "1.0.0", tokenId = tokenId, sn = sn },
                m_tokenInfo = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = tokenId }, "2.0"),
            };
            // Only the fingerprint tests pass true; the module with FirmVer 0.9.0 then ends in
            // FingerprintFail.
            info.authConfig.WifiConfig.getFirmwareFinger = fingerprint;
            return info;
        }

        /// <summary>What an order caller passes: order code, request id and SN besides the token.</summary>
        internal static AuthInfoModel Order(string orderCode, string tokenId, string sn)
        {
            // Builds on the token form and adds the order fields; the request id comes from the
            // SN, e.g. SN-Q1 gives req-SN-Q1.
            var info = Token(tokenId, sn);
            info.orderCode = orderCode;
            info.cloudAuthReq.requestId = "req-" + sn;
            return info;
        }

        /// <summary>A token like <paramref name="like"/> with these instructions (code, extConfig), and its order ORDER-id.</summary>
        internal static JObject NewToken(CloudFixture fixture, string like, string id, params (string code, string ext)[] instructions)
        {
            // Deep-clones the whole record of the token whose id is like, so quota and other
            // settings carry over and only the id and both instruction lists change; First throws
            // if no token has that id.
            var token = (JObject)fixture.Cloud.Data["tokens"].First(t => (string)t["info"]["id"] == like).DeepClone();
            token["info"]["id"] = id;
            // instructions keeps only the codes, while instructionsV2 pairs each code with its
            // extConfig, which stays a JSON string, e.g. "{\"mode\":1}" for tyabimydvc.
            token["info"]["instructions"] = new JArray(instructions.Select(i => i.code));
            token["info"]["instructionsV2"] = new JArray(instructions.Select(i => new JObject { ["code"] = i.code, ["extConfig"] = i.ext }));
            // Registers the clone with an order named ORDER- plus the id, e.g.
            // ORDER-tk-wifi-order, which the order-only test passes as its order code.
            fixture.Cloud.SetToken(token, "ORDER-" + id);
            return token;
        }

        /// <summary>The authorization the cloud issued last for this MAC.</summary>
        internal static JObject Issued(CloudFixture fixture, string mac) =>
            fixture.Cloud.Data["auths"].Children<JObject>().Last(a => (string)a["mac"] == mac.ToUpperInvariant());

        /// <summary>
        /// Counts validated authorizations of a token over all MACs, earlier tests in the
        /// collection included, so tests compare amount with this count rather than a fixed number.
        /// </summary>
        internal static int Validated(CloudFixture fixture, string tokenId) =>
            fixture.Cloud.Data["auths"].Count(a => (string)a["tokenId"] == tokenId && (bool)a["validated"]);

        /// <summary>
        /// Capability is "03" unless given; the call sites that pass other strings explain them in
        /// their own comments.
        /// </summary>
        private static DeviceSettings Module(string mac, string capability = "03") => new DeviceSettings { Mac = mac, Capability = capability };

        /// <summary>
        /// Full token run with the fingerprint step: the module must hold the uuid, access key and
        /// MAC the cloud issued, progress must end at 100, and the log must show frames both sent
        /// and received.
        /// </summary>
        [Fact]
        public void TokenAuthorizationOfAModule()
        {
            using (var link = new ModuleLink("wifi", Module("a0b1c2000001")))
            {
                var auth = new AuthCollection.AuthCollection();
                var progress = new List<int>();
                var log = new List<OperateType>();
                auth.AuthProgressEvent += (s, e) => progress.Add(e.Progress);
                auth.AuthLogEvent += (s, e) => log.Add(e.LogData.OpType);

                // The result model is discarded; amount is checked against the cloud's validated
                // count for tk-wifi.
                Assert.True(auth.WifiTokenAuth(link.PortName, 9600, Token("tk-wifi", fingerprint: true), out _, out int amount));

                // Issued matches the MAC in upper case, so the cloud record and link.State.Mac
                // compared below both hold it that way, while Module was given it in lower case.
                JObject issued = Issued(fixture, "a0b1c2000001");
                Assert.True((bool)issued["validated"]);
                Assert.Equal(Validated(fixture, "tk-wifi"), amount);
                Assert.Equal((string)issued["uuid"], link.State.Uuid);
                Assert.Equal((string)issued["accessKey"], link.State.AuthKey);
                Assert.Equal((string)issued["mac"], link.State.Mac);
                Assert.Equal(100, progress.Last());
                Assert.Contains(OperateType.Send, log);
                Assert.Contains(OperateType.Receive, log);
            }
        }

        [Fact]
        public void OrderAuthorizationConsumesTheQuotaUntilItIsUsedUp()
        {
            // One AuthCollection serves both links, so any state it keeps between calls carries
            // from the first run into the second.
            var auth = new AuthCollection.AuthCollection();
            using (var link = new ModuleLink("wifi", Module("a0b1c2000002", "000000")))
            {
                // A module that keeps no uuid of its own (NeedWriteMac 0) is validated by production id + MAC.
                Assert.True(auth.WifiAuth(link.PortName, 9600, Order("ORDER-QUOTA1", "tk-quota1", "SN-Q1"), out _, out int amount));
                // The first module to use ORDER-QUOTA1 is the only one this test expects the order
                // to accept.
                Assert.Equal(1, amount);
                Assert.Equal((string)Issued(fixture, "a0b1c2000002")["uuid"], link.State.Uuid);
            }
            // Same order code and token but a new MAC and SN-Q2; the order is now used up, so
            // registration fails, amount is 0 and no uuid reaches the module.
            using (var link = new ModuleLink("wifi", Module("a0b1c2000003")))
            {
                Assert.False(auth.WifiAuth(link.PortName, 9600, Order("ORDER-QUOTA1", "tk-quota1", "SN-Q2"), out AuthResultModel ret, out int amount));
                Assert.Equal(AuthMsgCode.RegisterFail, ret.Code);
                Assert.Equal(0, amount);
                Assert.Null(link.State.Uuid);
            }
        }

        /// <summary>
        /// Authorizes a module and checks it in both the token and the order form, then expects a
        /// blank module to fail.
        /// </summary>
        [Fact]
        public void SecondCheckPassesForAnAuthorizedModuleAndFailsForABlankOne()
        {
            var auth = new AuthCollection.AuthCollection();
            using (var link = new ModuleLink("wifi", Module("a0b1c2000004")))
            {
                // The module is authorized first so both second checks have an authorization to
                // verify; each reports the token's current validated count.
                Assert.True(auth.WifiTokenAuth(link.PortName, 9600, Token("tk-wifi"), out _, out _));
                Assert.True(auth.WifiTokenSecondCheck(link.PortName, 9600, Token("tk-wifi"), out _, out int amount));
                Assert.Equal(Validated(fixture, "tk-wifi"), amount);
                Assert.True(auth.WifiSecondCheck(link.PortName, 9600, Order("ORDER-WIFI", "tk-wifi", "SN-W4"), out _, out amount));
                Assert.Equal(Validated(fixture, "tk-wifi"), amount);
            }
            // Never authorized, so it holds nothing for the check to read.
            using (var link = new ModuleLink("wifi", Module("a0b1c2000005")))
            {
                // A blank module holds no country code, the first thing read back for this token.
                Assert.False(auth.WifiTokenSecondCheck(link.PortName, 9600, Token("tk-wifi"), out AuthResultModel ret, out int amount));
                Assert.Equal(AuthMsgCode.ReadCountryCodeFail, ret.Code);
                Assert.Equal(0, amount);
            }
        }

        [Fact]
        public void OrderInstructionStepsRunToTheirEnd()
        {
            // tk-wifi-instr: homekit, pin_hotspot, report_imei, telecom_direct_connect, non_inductive_dist_network,
            // lock_file, firmware_config; the station reported the module's IMEI for the SN before.
            var auth = new AuthCollection.AuthCollection();
            var settings = Module("a0b1c2000010");
            // The IMEI preset in the module's store is the same one reported to the cloud for
            // SN-I1 on the next line.
            settings.Store["imei"] = "860000000000010";
            // Runs before the link opens and must succeed, or the test stops here.
            Assert.True(CalrebexCloudIf.ReportIMEI(new ReportIMEIReq { orderCode = "ORDER-WIFI-INSTR", sn = "SN-I1", imei = "860000000000010" }, "1.0").success);
            using (var link = new ModuleLink("wifi", settings))
            {
                // The same info object goes to the auth run and to the second check, so any field
                // the auth run fills in is seen by the check.
                var info = Order("ORDER-WIFI-INSTR", "tk-wifi-instr", "SN-I1");
                Assert.True(auth.WifiAuth(link.PortName, 9600, info, out _, out _));
                Assert.True(auth.WifiSecondCheck(link.PortName, 9600, info, out _, out _));

                // Single requires exactly one HomeKit record assigned to this SN, and it must be
                // marked used; the module's stored homekit JSON must carry its atoken.
                JObject homekit = fixture.Cloud.Data["homekit"].Children<JObject>().Single(r => (string)r["assignedTo"] == "sn:SN-I1");
                Assert.True((bool)homekit["used"]);
                Assert.Equal((string)homekit["atoken"], (string)JObject.Parse(link.State.Store["homekit"])["atoken"]);
                // Hotspot pins are assigned by uuid rather than SN, so this lookup depends on the
                // uuid written during the auth run.
                JObject pin = fixture.Cloud.Data["hotspotPins"].Children<JObject>().Single(r => (string)r["assignedTo"] == "uuid:" + link.State.Uuid);
                Assert.Equal((string)pin["pin"], link.State.Store["distributeNetPin"]);
                Assert.Equal((string)pin["hotspotName"], (string)link.State.Config["ap_ssid"]);
                // CXEI must be "CX" followed by the SN, e.g. SN-I1 gives CXSN-I1.
                Assert.Equal("CXSN-I1", (string)JObject.Parse(link.State.Store["SPInfo"])["CXEI"]);
                Assert.Contains("deviceSecret", link.State.Store["telecomInfo"]);
                // Both files must be marked checked on the module, and its country code must read
                // CN.
                Assert.True(link.State.Files["config"].Checked);
                Assert.True(link.State.Files["lock_file"].Checked);
                Assert.Equal("CN", link.State.CountryCode);
            }
        }

        [Fact]
        public void OrderOnlyInstructionStepsRunToTheirEnd()
        {
            // Clones tk-wifi into tk-wifi-order with three instructions and empty extConfig; its
            // order ORDER-tk-wifi-order is the code passed below.
            NewToken(fixture, "tk-wifi", "tk-wifi-order", ("ffs", ""), ("open_sdk", ""), ("order_report_sn", ""));
            // EfuseUuid is set so the efuse assertion below has an id to find against the token.
            using (var link = new ModuleLink("wifi", new DeviceSettings { Mac = "a0b1c2000030", Capability = "03", EfuseUuid = "efuse-30" }))
            {
                Assert.True(new AuthCollection.AuthCollection().WifiAuth(link.PortName, 9600, Order("ORDER-tk-wifi-order", "tk-wifi-order", "SN-O1"), out _, out _));

                // The order's records must now include SN-O1, and efuse-30 must be recorded
                // against tk-wifi-order.
                Assert.Contains(fixture.Cloud.Data["orders"].Single(o => (string)o["tokenId"] == "tk-wifi-order")["records"], r => (string)r["sn"] == "SN-O1");
                Assert.Contains(fixture.Cloud.Data["efuses"], e => (string)e["efuseId"] == "efuse-30" && (string)e["tokenId"] == "tk-wifi-order");
                // The FFS record is assigned by SN, and its serialNumber must equal the sn in the
                // module's WssOBleConfig.
                JObject ffs = fixture.Cloud.Data["ffs"].Children<JObject>().Single(r => (string)r["assignedTo"] == "sn:SN-O1");
                Assert.Equal((string)ffs["serialNumber"], (string)JObject.Parse(link.State.Store["WssOBleConfig"])["sn"]);
            }
        }

        [Fact]
        public void TokenInstructionStepsRunToTheirEnd()
        {
            // The register center written first (tyabi9jap4) must be the one the cloud assigns for SL 0.
            string dns = new JObject { ["private_cloud_dns_config"] = fixture.Cloud.Data["registerCenter"].ToString(Newtonsoft.Json.Formatting.None) }.ToString();
            NewToken(fixture, "tk-wifi", "tk-wifi-v2", ("matter", ""), ("homekit", ""), ("sweeper_local_auth_sign", ""), ("lock_boot_pic", ""),
                ("ffs_token", ""), ("tyabi9jap4", dns), ("tyabimydvc", "{\"mode\":1}"));
            // Capability: NeedWriteMac 3, device certificate and local auth, SL 0.
            using (var link = new ModuleLink("wifi", Module("a0b1c2000020", "03005000")))
            {
                // The token form is given no SN here, so the auth run fills info.cloudAuthReq.sn.
                var auth = new AuthCollection.AuthCollection();
                // A Matter token without SN gets one from the cloud.
                var info = Token("tk-wifi-v2");
                Assert.True(auth.WifiTokenAuth(link.PortName, 9600, info, out _, out _));
                // The second check needs the SN obtained during the auth run, so a fresh token
                // info is built with it.
                Assert.True(auth.WifiTokenSecondCheck(link.PortName, 9600, Token("tk-wifi-v2", info.cloudAuthReq.sn), out _, out _));

                JObject issued = Issued(fixture, "a0b1c2000020");
                var store = link.State.Store;
                // The SN the cloud assigned starts with TKWIFI-.
                Assert.StartsWith("TKWIFI-", (string)issued["sn"]);
                // The module's pskKey must match the slPsk the cloud issued, since this capability
                // asks for SL 0.
                Assert.Equal((string)issued["slPsk"], (string)link.State.Config["pskKey"]);
                Assert.Equal((string)fixture.Cloud.Data["certificate"]["certificateContent"], store["Certificate"]);
                Assert.Equal((string)fixture.Cloud.Data["matter"]["dacCrt"], store["matterDacCrt"]);
                // The Matter resource stored on the module must name the issued uuid as
                // uniqueDeviceId.
                Assert.Equal((string)issued["uuid"], (string)JObject.Parse(store["matterResource"])["payload"]["uniqueDeviceId"]);
                Assert.NotNull(JObject.Parse(store["localAuthSignMessage"])["sign"]["r"]);
                Assert.Equal("RC-CN", (string)JObject.Parse(store["registerCenterMf"])["code"]);
                Assert.NotEmpty((string)JObject.Parse(store["write_sweeperSign"])["data"]);
                Assert.True(link.State.Files["lock_boot_pic"].Checked);
                Assert.Contains("\"sn\":\"FFS", store["WssOBleConfig"]);
                Assert.Contains("tyabimydvc", store["production:transProductionInstructions"]);
                // HomeKit is assigned here by uuid, whereas in the order test it was assigned by
                // SN.
                Assert.True((bool)fixture.Cloud.Data["homekit"].Children<JObject>().Single(r => (string)r["assignedTo"] == "uuid:" + issued["uuid"])["used"]);
            }
        }

        /// <summary>
        /// Each step triggers one failure and checks its code; the messages list records
        /// AuthMessageEvent for the final assertion.
        /// </summary>
        [Fact]
        public void ErrorPathsFailWithTheirCode()
        {
            var auth = new AuthCollection.AuthCollection();
            var messages = new List<string>();
            auth.AuthMessageEvent += (s, e) => messages.Add(e.Message);

            // An empty port name ends the run with NoSerialPort.
            Assert.False(auth.WifiTokenAuth("", 9600, Token("tk-wifi"), out AuthResultModel ret, out _));
            Assert.Equal(CommonMsgCode.NoSerialPort, ret.Code);

            NewToken(fixture, "tk-wifi", "tk-wifi-voice", ("voice_print", ""));
            // No ModuleLink is open on COM9; the expected result is DismatchInstruction, with
            // voice_print named in MessageDetail.
            Assert.False(auth.WifiTokenAuth("COM9", 9600, Token("tk-wifi-voice"), out ret, out _));
            Assert.Equal(CommonMsgCode.DismatchInstruction, ret.Code);
            Assert.Contains("voice_print", ret.MessageDetail);

            NewToken(fixture, "tk-wifi", "tk-wifi-opensdk", ("open_sdk", ""));
            using (var link = new ModuleLink("wifi", Module("a0b1c2000040")))
            {
                // open_sdk is refused in the token form, although the order-only test runs it
                // through WifiAuth.
                Assert.False(auth.WifiTokenAuth(link.PortName, 9600, Token("tk-wifi-opensdk"), out ret, out _));
                Assert.Equal(AuthMsgCode.NotSupportTokenOpenSdk, ret.Code);
            }
            // The module reports FirmVer 0.9.0 and the fingerprint step is on, so the run fails
            // and no uuid is written.
            using (var link = new ModuleLink("wifi", new DeviceSettings { Mac = "a0b1c2000041", FirmVer = "0.9.0" }))
            {
                Assert.False(auth.WifiTokenAuth(link.PortName, 9600, Token("tk-wifi", fingerprint: true), out ret, out _));
                Assert.Equal(AuthMsgCode.FingerprintFail, ret.Code);
                Assert.Null(link.State.Uuid);
            }
            // This link is built with null and is expected never to enter test mode; the lowered
            // retry counts are what the run gives up after.
            using (var port = new ModuleLink(null))
            {
                var info = Token("tk-wifi");
                info.authConfig.WifiConfig.EnterTestConfig = new EnterTestConfig { sendRetryTimes = 2, receiveRetryTimes = 3, receiveRetryInterval = 10 };
                Assert.False(auth.WifiTokenAuth(port.PortName, 9600, info, out ret, out _));
                Assert.Equal(AuthMsgCode.EnterTestModeFail, ret.Code);
            }
            // The last message raised must be the current description of EnterTestModeFail, the
            // final failure above.
            Assert.Equal(CodeDescription.GetCurrentCodeDesc(AuthMsgCode.EnterTestModeFail), messages.Last());
        }
    }
}
