using System.Collections.Generic;
using System.Linq;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.Model;
using Calrebex.Stubs;
using ElleLin;
using Newtonsoft.Json.Linq;
using Xunit;
using static Calrebex.Tests.WifiTests;

namespace Calrebex.Tests
{
    /// <summary>
    /// Thread authorization and second check through AuthCollection (ThreadAuth, ThreadTokenAuth, ThreadSecondCheck,
    /// ThreadTokenSecondCheck): ThreadAuthBase over WifiAuthBll and WiFiComServer, the MAC at ProtocolType 06.
    /// </summary>
    [Collection("cloud")]
    public class ThreadTests
    {
        /// <summary>
        /// Holds the shared cloud; WifiTests' helpers take the fixture to read its data.
        /// </summary>
        private readonly CloudFixture fixture;

        public ThreadTests(CloudFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A Thread module: writes its MAC (NeedWriteMac 3) and takes the country code as a power table (V2).</summary>
        private static DeviceSettings Module(string mac, string capability = "030020") => new DeviceSettings { Mac = mac, Capability = capability };

        [Fact]
        public void TokenAuthorizationOfAModule()
        {
            using (var link = new ModuleLink("wifi", Module("a0b1c3000001")))
            {
                var auth = new AuthCollection.AuthCollection();
                var progress = new List<int>();
                var log = new List<OperateType>();
                auth.AuthProgressEvent += (s, e) => progress.Add(e.Progress);
                auth.AuthLogEvent += (s, e) => log.Add(e.LogData.OpType);

                // amount is compared with the count Validated reads from the cloud for tk-thread,
                // not with a fixed 1, so the check holds whatever other tests have validated
                // before.
                Assert.True(auth.ThreadTokenAuth(link.PortName, 9600, Token("tk-thread", fingerprint: true), out _, out int amount));

                // Issued finds the cloud's authorization by the module's MAC.
                JObject issued = Issued(fixture, "a0b1c3000001");
                Assert.True((bool)issued["validated"]);
                Assert.Equal(Validated(fixture, "tk-thread"), amount);
                Assert.Equal((string)issued["uuid"], link.State.Uuid);
                Assert.Equal((string)issued["accessKey"], link.State.AuthKey);
                Assert.Equal((string)issued["mac"], link.State.Mac);
                // The module's V2 country code is JSON, and its CN entry must be 20.
                Assert.Equal(20, (int)JObject.Parse(link.State.CountryCodeV2)["CN"]);
                Assert.Equal(100, progress.Last());
                // The log events must include both sent and received frames.
                Assert.Contains(OperateType.Send, log);
                Assert.Contains(OperateType.Receive, log);
            }
        }

        [Fact]
        public void OrderAuthorizationAndSecondChecks()
        {
            var auth = new AuthCollection.AuthCollection();
            using (var link = new ModuleLink("wifi", Module("a0b1c3000002")))
            {
                // The order ties SN-T2 to this module in the cloud.
                var order = Order("ORDER-THREAD", "tk-thread", "SN-T2");
                Assert.True(auth.ThreadAuth(link.PortName, 9600, order, out _, out int amount));
                Assert.Equal(Validated(fixture, "tk-thread"), amount);
                Assert.Equal((string)Issued(fixture, "a0b1c3000002")["uuid"], link.State.Uuid);

                // Both second checks, by order and by token, must pass on the module just
                // authorized.
                Assert.True(auth.ThreadSecondCheck(link.PortName, 9600, order, out _, out amount));
                Assert.Equal(Validated(fixture, "tk-thread"), amount);
                Assert.True(auth.ThreadTokenSecondCheck(link.PortName, 9600, Token("tk-thread"), out _, out _));
            }
            using (var link = new ModuleLink("wifi", Module("a0b1c3000003")))
            {
                // A blank module holds no country code, the first thing read back for this token.
                Assert.False(auth.ThreadTokenSecondCheck(link.PortName, 9600, Token("tk-thread"), out AuthResultModel ret, out int amount));
                Assert.Equal(AuthMsgCode.ReadCountryCodeFail, ret.Code);
                // A failed second check reports an amount of 0.
                Assert.Equal(0, amount);
            }
        }

        [Fact]
        public void TokenInstructionStepsRunToTheirEnd()
        {
            // Every instruction ThreadTokenAuth takes; pin_hotspot needs the token's hotspot name for SL 0.
            JObject token = NewToken(fixture, "tk-thread", "tk-thread-instr", ("firmware_config", ""), ("country_code", ""), ("pin_hotspot", ""), ("matter", ""), ("homekit", ""));
            token["info"]["firmwareConfigUrl"] = "firmware_config.json";
            token["info"]["wifiHotspotName"] = "SmartLife-TEST";
            // Capability: device certificate, country code V2 and local auth, SL 0.
            using (var link = new ModuleLink("wifi", Module("a0b1c3000004", "03007000")))
            {
                var auth = new AuthCollection.AuthCollection();
                var info = Token("tk-thread-instr");
                Assert.True(auth.ThreadTokenAuth(link.PortName, 9600, info, out _, out _));
                // The second check gets the SN the auth run used, read back from that run's
                // request.
                Assert.True(auth.ThreadTokenSecondCheck(link.PortName, 9600, Token("tk-thread-instr", info.cloudAuthReq.sn), out _, out _));

                JObject issued = Issued(fixture, "a0b1c3000004");
                var store = link.State.Store;
                Assert.StartsWith("TKTHREAD-", (string)issued["sn"]);
                Assert.True(link.State.Files["config"].Checked);
                Assert.Equal("CN", link.State.CountryCode);
                // The hotspot pin record is assigned to "uuid:" plus the issued uuid, and its pin
                // and hotspot name must be on the module.
                JObject pin = fixture.Cloud.Data["hotspotPins"].Children<JObject>().Single(r => (string)r["assignedTo"] == "uuid:" + issued["uuid"]);
                Assert.Equal((string)pin["pin"], store["distributeNetPin"]);
                Assert.Equal((string)pin["hotspotName"], (string)link.State.Config["ap_ssid"]);
                // The module's psk key must be the cloud's slPsk.
                Assert.Equal((string)issued["slPsk"], (string)link.State.Config["pskKey"]);
                Assert.Equal((string)fixture.Cloud.Data["matter"]["paiCrt"], store["matterPaiCrt"]);
                Assert.Equal((string)issued["uuid"], (string)JObject.Parse(store["matterResource"])["payload"]["uniqueDeviceId"]);
                Assert.Equal((string)fixture.Cloud.Data["certificate"]["privateKey"], store["privateKey"]);
                Assert.NotNull(JObject.Parse(store["localAuthSignMessage"])["sign"]);
                // The HomeKit record is found by the same uuid assignment; it must be marked used,
                // with its setup code on the module.
                JObject homekit = fixture.Cloud.Data["homekit"].Children<JObject>().Single(r => (string)r["assignedTo"] == "uuid:" + issued["uuid"]);
                Assert.True((bool)homekit["used"]);
                Assert.Equal((string)homekit["setupCode"], (string)JObject.Parse(store["homekit"])["setupCode"]);
            }
        }

        [Fact]
        public void ErrorPathsFailWithTheirCode()
        {
            var auth = new AuthCollection.AuthCollection();
            // An empty port name fails with NoSerialPort.
            Assert.False(auth.ThreadTokenAuth("", 9600, Token("tk-thread"), out AuthResultModel ret, out _));
            Assert.Equal(CommonMsgCode.NoSerialPort, ret.Code);

            // ThreadTokenAuth takes fewer instructions than the Wi-Fi and Thread order flows.
            NewToken(fixture, "tk-thread", "tk-thread-telecom", ("telecom_direct_connect", ""));
            // COM9 is never opened: the instruction check fails first and names the instruction in
            // its detail.
            Assert.False(auth.ThreadTokenAuth("COM9", 9600, Token("tk-thread-telecom"), out ret, out _));
            Assert.Equal(CommonMsgCode.DismatchInstruction, ret.Code);
            Assert.Contains("telecom_direct_connect", ret.MessageDetail);

            // A module that does not take a MAC while the cloud allocates one.
            using (var link = new ModuleLink("wifi", Module("a0b1c3000005", "000020")))
            {
                Assert.False(auth.ThreadTokenAuth(link.PortName, 9600, Token("tk-thread"), out ret, out _));
                Assert.Equal(AuthMsgCode.FirmNotNeedMacCloudHas, ret.Code);
            }
            // A token with a country code for a module without country code V2.
            using (var link = new ModuleLink("wifi", Module("a0b1c3000006", "030000")))
            {
                Assert.False(auth.ThreadTokenAuth(link.PortName, 9600, Token("tk-thread"), out ret, out _));
                Assert.Equal(AuthMsgCode.WriteCountryCodeFail, ret.Code);
                // A refused country code leaves the module's V2 country code unset.
                Assert.Null(link.State.CountryCodeV2);
            }
            // No protocol: the pty pair exists but nothing answers on the module end.
            using (var port = new ModuleLink(null))
            {
                var info = Token("tk-thread");
                // Short retry settings make the silent port fail quickly at entering test mode.
                info.authConfig.WifiConfig.EnterTestConfig = new EnterTestConfig { sendRetryTimes = 2, receiveRetryTimes = 3, receiveRetryInterval = 10 };
                Assert.False(auth.ThreadTokenAuth(port.PortName, 9600, info, out ret, out _));
                Assert.Equal(AuthMsgCode.EnterTestModeFail, ret.Code);
            }
        }
    }
}
