using System;
using System.Collections.Generic;
using System.Linq;
using Calrebex.AuthCollection;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.Stubs;
using Calrebex.Stubs.Cloud;
using ElleLin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrebex.Tests
{
    /// <summary>Linux modules over the serial port: AuthCollection.LinuxAuth / LinuxTokenAuth and their second checks.</summary>
    [Collection("cloud")]
    public class LinuxSerialTests
    {
        /// <summary>
        /// The cloud's Data is shared by every class in the "cloud" collection, so each test
        /// registers its tokens under an id of its own.
        /// </summary>
        private readonly CloudStandIn cloud;

        /// <summary>
        /// xUnit supplies the fixture, and tests in one collection do not run in parallel, so no
        /// two tests change the shared cloud data at once.
        /// </summary>
        public LinuxSerialTests(CloudFixture fixture)
        {
            cloud = fixture.Cloud;
        }

        /// <summary>A Linux token of the cloud stand-in (a copy of tk-linux with these info fields), with its order ORDER-{id}.</summary>
        internal static string Token(CloudStandIn cloud, string id, object info = null, bool structMac = false)
        {
            // Works on a deep copy of the stock tk-linux token, so the edits below leave the
            // source record unchanged. First throws if the cloud has no tk-linux token.
            var token = (JObject)cloud.Data["tokens"].First(t => (string)t["info"]["id"] == "tk-linux").DeepClone();
            token["info"]["id"] = id;
            // Set on every copy, so a copy never keeps whatever structMac value the source token
            // holds.
            token["structMac"] = structMac;
            // The anonymous object is turned into JSON and merged into the copy's info. With null,
            // the copy keeps tk-linux's info apart from its new id.
            if (info != null) ((JObject)token["info"]).Merge(JObject.FromObject(info));
            // Registers the token with the order code ORDER-{id}, the same code Info puts in
            // orderCode for order runs.
            cloud.SetToken(token, "ORDER-" + id);
            return id;
        }

        /// <summary>The authorization input as a caller builds it: the token info from the cloud, an order and an SN for order runs.</summary>
        internal static AuthInfoModel Info(string tokenId, bool order, string sn = null) => new AuthInfoModel
        {
            orderCode = order ? "ORDER-" + tokenId : "",
            m_tokenInfo = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = tokenId }, "2.0"),
            cloudAuthReq = new CloudAuthReqModel { tokenId = tokenId, sn = sn, requestId = Guid.NewGuid().ToString("N"), sftVersion = "1.0.0" }
        };

        /// <summary>
        /// Null gives an empty test-mode object, so no test-mode field is set on the module.
        /// </summary>
        internal static DeviceSettings Module(object testMode = null) =>
            new DeviceSettings { TestMode = testMode == null ? new JObject() : JObject.FromObject(testMode) };

        /// <summary>One more HomeKit record in the cloud's pool, for the one a run takes.</summary>
        internal static void AddHomeKit(CloudStandIn cloud)
        {
            // Clones the first pool record and strips its assignment and used flag, so the clone
            // is free to be handed out. The new auuid keeps it apart from the source record.
            var record = (JObject)cloud.Data["homekit"].First().DeepClone();
            record.Remove("assignedTo");
            record.Remove("used");
            record["auuid"] = Guid.NewGuid().ToString("N");
            ((JArray)cloud.Data["homekit"]).Add(record);
        }

        /// <summary>
        /// Single fails the test if the cloud holds no authorization for the uuid, or more than
        /// one.
        /// </summary>
        internal static JObject AuthOf(CloudStandIn cloud, string uuid) => cloud.Data["auths"].Children<JObject>().Single(a => (string)a["uuid"] == uuid);

        [Fact]
        public void OrderAuthWritesTheCloudAuthorizationAndTheSecondCheckFindsIt()
        {
            // Only country_code is asked for, so the module is expected to end up with just the
            // country code CN written.
            string tokenId = Token(cloud, "tk-linux-serial-order", new { instructions = new[] { "country_code" } });
            var info = Info(tokenId, true, "LXS-0001");
            var collection = new AuthCollection.AuthCollection();
            AuthDataRsp data = null;
            // The event is the only way the test learns the issued MAC and uuid. If it is never
            // raised, data stays null and the lines that read it throw.
            collection.AuthDataEvent += (s, e) => data = e.AuthDataRsp;
            using (var link = new ModuleLink("linux", Module()))
            {
                // retMsg's detail becomes the assert message; the ?. keeps the assert itself from
                // throwing when no message comes back.
                Assert.True(collection.LinuxAuth(link.PortName, 115200, info, out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                JObject auth = AuthOf(cloud, data.Uuid);
                Assert.True((bool)auth["validated"]);
                Assert.Equal((string)auth["mac"], data.Mac);
                Assert.Equal(data.Mac, link.State.Mac);
                // The cloud's accessKey must be exactly what the module was given as authKey.
                Assert.Equal((string)auth["accessKey"], (string)link.State.Config["authKey"]);
                Assert.Equal("CN", link.State.CountryCode);

                // Anonymous types compare by value, so this snapshot equals the later one only if
                // both MAC and uuid are unchanged after the second check, whether or not that
                // check raises the event again.
                var issued = new { data.Mac, data.Uuid };
                Assert.True(collection.LinuxSecondCheck(link.PortName, 115200, info, out retMsg, out amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                Assert.Equal(issued, new { data.Mac, data.Uuid });
            }
        }

        [Fact]
        public void TokenAuthTakesEveryInstructionStepAndTheSecondCheckFindsTheSnByUuid()
        {
            string tokenId = Token(cloud, "tk-linux-serial-all", new
            {
                instructions = new[] { "country_code", "firmware_config", "boot_pic", "homekit", "matter" },
                instructionsV2 = new[]
                {
                    new { code = "tyabijcj5y", extConfig = "YmF0dGVyeSBjdXJ2ZQ==" },
                    new { code = "tyabi3amjj", extConfig = "http://127.0.0.1/ota;config-7" },
                    new { code = "tyabiupvgd", extConfig = "{\"languageType\":\"en\"}" }
                },
                firmwareConfigUrl = "lock_file.bin",
                bootPictureUrl = "boot_pic.bin"
            });
            // A token run: orderCode stays empty and no SN is given, so the SN comes from the
            // cloud, checked below by its TKLINUX- prefix.
            var info = Info(tokenId, false);
            var collection = new AuthCollection.AuthCollection();
            AuthDataRsp data = null;
            collection.AuthDataEvent += (s, e) => data = e.AuthDataRsp;
            // The homekit step takes a record from the pool; adding one first means earlier tests
            // cannot have used them all up.
            AddHomeKit(cloud);
            // The test mode turns on the module paths these instructions need: a HomeKit type, the
            // psk key, the firmware key and the local auth sign.
            using (var link = new ModuleLink("linux", Module(new { homekitType = "2", writePskKey = true, writeFirmwareKey = "1", localAuthSign = true })))
            {
                Assert.True(collection.LinuxTokenAuth(link.PortName, 115200, info, out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                var store = link.State.Store;
                JObject auth = AuthOf(cloud, data.Uuid);
                Assert.StartsWith("TKLINUX-", (string)auth["sn"]);
                Assert.Equal(info.m_tokenInfo.result.firmwareKey, store["firmwareKey"]);
                Assert.Equal("YmF0dGVyeSBjdXJ2ZQ==", store["batteryCurveInformation"]);
                Assert.Equal("http://127.0.0.1/ota;config-7", store["urlAndConfig"]);
                Assert.Equal("en", store["languageType"]);
                Assert.All(new[] { "oem", "bootpicture", "homekit" }, f => Assert.True(link.State.Files[f].Checked, f));
                JObject homekit = JObject.Parse(store["homekit"]);
                // The HomeKit JSON on the module names its pool record by auuid, and that record
                // must now be marked used.
                Assert.True((bool)cloud.Data["homekit"].Single(h => (string)h["auuid"] == (string)homekit["auuid"])["used"]);
                Assert.Contains("\"discriminator\"", store["matterResource"]);
                Assert.StartsWith("-----BEGIN CERTIFICATE-----", store["matterDacCrt"]);
                Assert.Equal((string)auth["pskKey"], (string)link.State.Config["pskKey"]);

                // A fresh Info gives the second check its own requestId; the check must still find
                // the module's SN in the cloud.
                Assert.True(collection.LinuxTokenSecondCheck(link.PortName, 115200, Info(tokenId, false), out retMsg, out amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
            }
        }

        [Fact]
        public void OrderAuthReportsTheImeiAndWritesTheStructMacsAndHomekit()
        {
            // structMac: true lets the cloud issue slave MACs, and report_imei sends the module's
            // IMEI to the order record.
            string tokenId = Token(cloud, "tk-linux-serial-imei", new { instructions = new[] { "report_imei", "homekit" } }, structMac: true);
            var info = Info(tokenId, true, "LXS-0002");
            // the caller hands in the module's test-mode answer
            info.ExternInfo = new List<object> { new LinuxEnterTestModeRsp { HomekitType = "1" } };
            AddHomeKit(cloud);
            using (var link = new ModuleLink("linux", Module()))
            {
                // The amount is discarded; this test checks only what reached the cloud and the
                // module.
                Assert.True(new AuthCollection.AuthCollection().LinuxAuth(link.PortName, 115200, info, out var retMsg, out _), retMsg?.MessageDetail);
                // This token's order must hold exactly one record, the one this run reported;
                // Single fails otherwise.
                JObject record = cloud.Data["orders"].Children<JObject>().Single(o => (string)o["tokenId"] == tokenId)["records"].Children<JObject>().Single();
                Assert.Equal(link.State.Settings.Store["imei"], (string)record["imei"]);
                JObject auth = AuthOf(cloud, (string)link.State.Config["uuid"]);
                // Entry 1 of the cloud's structMac list must be the MAC the module stores as
                // slaveMac1.
                Assert.Equal((string)auth["structMac"][1]["mac"], link.State.Store["slaveMac1"]);
                // The HomeKit record written to the module carries the order's SN.
                Assert.Equal("LXS-0002", (string)JObject.Parse(link.State.Store["homekit"])["sn"]);
            }
        }

        /// <summary>Refusals before the port is opened.</summary>
        [Fact]
        public void RefusalsBeforeTheModuleIsTouched()
        {
            var collection = new AuthCollection.AuthCollection();
            string tokenId = Token(cloud, "tk-linux-serial-refused");
            // Each key is set on a fresh Info, so the two runs do not see each other's change.
            // COM-none names no device, so an AuthLimit result means the refusal came before any
            // port was opened.
            foreach (string key in new[] { "keyfa7hya4gfa7g9", "keym557nqw3p8p7m" })
            {
                var info = Info(tokenId, false);
                info.m_tokenInfo.result.firmwareKey = key;
                Assert.False(collection.LinuxTokenAuth("COM-none", 115200, info, out var retMsg, out _));
                Assert.Equal(CommonMsgCode.AuthLimit, retMsg.Code);
            }
            // order: false leaves orderCode empty, which LinuxAuth refuses with NoOrderCode even
            // though an SN is given.
            Assert.False(collection.LinuxAuth("COM-none", 115200, Info(tokenId, false, "LXS-0003"), out var noOrder, out _));
            Assert.Equal(CommonMsgCode.NoOrderCode, noOrder.Code);
            var unknown = Info(tokenId, true, "LXS-0003");
            // An instruction the Linux order flow does not take makes the instruction check fail
            // with DismatchInstruction.
            unknown.m_tokenInfo.result.instructions.Add("ffs_token");
            Assert.False(collection.LinuxAuth("COM-none", 115200, unknown, out var mismatch, out _));
            Assert.Equal(CommonMsgCode.DismatchInstruction, mismatch.Code);
        }

        /// <summary>
        /// Each row gives the token's info overrides (null for none), the module's test mode (null
        /// for none) and the code the run must fail with.
        /// </summary>
        public static IEnumerable<object[]> ModuleRefusals => new[]
        {
            // the token asks for HomeKit, the firmware has none
            new object[] { new { instructions = new[] { "homekit" } }, new { homekitType = "0" }, AuthMsgCode.WriteHomeKitFail },
            // the firmware has HomeKit, the token does not ask for it
            new object[] { null, new { homekitType = "1" }, AuthMsgCode.WriteHomeKitFail },
            // the module takes only upper-case country codes
            new object[] { new { instructions = new[] { "country_code" }, countryCode = "cn" }, null, AuthMsgCode.WriteCountryCodeFail },
            new object[] { new { instructionsV2 = new[] { new { code = "tyabijcj5y", extConfig = "" } } }, null, AuthMsgCode.BatteryInfoEmpty },
        };

        [Theory]
        [MemberData(nameof(ModuleRefusals))]
        public void TokenAuthStopsWhereTokenAndModuleDisagree(object token, object testMode, int code)
        {
            // The id joins the code with "t" or "n" for whether a token override is given, so the
            // two WriteHomeKitFail rows get different tokens, such as tk-linux-serial-{code}t and
            // tk-linux-serial-{code}n.
            string tokenId = Token(cloud, "tk-linux-serial-" + code + (token == null ? "n" : "t"), token);
            using (var link = new ModuleLink("linux", Module(testMode)))
            {
                Assert.False(new AuthCollection.AuthCollection().LinuxTokenAuth(link.PortName, 115200, Info(tokenId, false), out var retMsg, out _));
                Assert.Equal(code, retMsg.Code);
                // A refused run must leave no uuid in the module's config.
                Assert.Null(link.State.Config["uuid"]);
            }
        }

        [Fact]
        public void SecondCheckRefusesAModuleThatWasNotAuthorizedOrWasChanged()
        {
            // An empty countryCode keeps the country step out of every run in this test.
            string tokenId = Token(cloud, "tk-linux-serial-check", new { countryCode = "" });
            var collection = new AuthCollection.AuthCollection();
            using (var link = new ModuleLink("linux", Module(new { writePskKey = true })))
            {
                // The module has not been authorized yet, so reading its auth config back fails.
                Assert.False(collection.LinuxTokenSecondCheck(link.PortName, 115200, Info(tokenId, false), out var retMsg, out _));
                Assert.Equal(AuthMsgCode.ReadAuthConfFail, retMsg.Code);

                Assert.True(collection.LinuxTokenAuth(link.PortName, 115200, Info(tokenId, false), out retMsg, out _), retMsg?.MessageDetail);
                // With writePskKey on, a changed psk key makes the second check fail with
                // KeyCheckFail.
                link.State.Config["pskKey"] = "0000";
                Assert.False(collection.LinuxTokenSecondCheck(link.PortName, 115200, Info(tokenId, false), out retMsg, out _));
                Assert.Equal(AuthMsgCode.KeyCheckFail, retMsg.Code);
                // Turning writePskKey off takes the psk key, still 0000, out of the check, so the
                // changed auth key is what the next check reports.
                link.State.Settings.TestMode["writePskKey"] = false;
                link.State.Config["authKey"] = "0000";
                Assert.False(collection.LinuxTokenSecondCheck(link.PortName, 115200, Info(tokenId, false), out retMsg, out _));
                Assert.Equal(AuthMsgCode.AuthValidatenFail, retMsg.Code);
            }
        }
    }
}

namespace Calrebex.Tests
{
    using System.Net;
    using System.Net.Sockets;
    using Calrebex.AuthCollection.Event;
    using Calrebex.Model;
    using Calrebex.Util;
    using static LinuxSerialTests;

    /// <summary>Linux modules over TCP (LinuxAuth_TCP, LinuxTokenAuth_TCP, Authorize.AuthWithTCP) and over 4G (Linux4GAuth_TCP, Linux4GTokenAuth_TCP).</summary>
    [Collection("cloud")]
    public class LinuxTcpTests
    {
        private readonly CloudStandIn cloud;

        public LinuxTcpTests(CloudFixture fixture)
        {
            cloud = fixture.Cloud;
        }

        /// <summary>The caller's 4G link: every frame goes to the module stand-in over this connection and its reply frame comes back.</summary>
        private static Fun<Linux4GEventArgs, BasicFrame> Carrier(TcpClient client) => e =>
        {
            // One TcpClient carries every frame of the run, so each call writes its frame and
            // reads only until its own reply is complete.
            var stream = client.GetStream();
            byte[] send = e.frame_send.ConvertFrameToBytes().ToArray(), chunk = new byte[4096];
            stream.Write(send, 0, send.Length);
            var received = new List<byte>();
            for (int n; (n = stream.Read(chunk, 0, chunk.Length)) > 0;)
            {
                received.AddRange(chunk.Take(n));
                // ExtractFrame gets every byte read so far, with a frame carrying the sent header
                // as template. The handler returns once the result has the Over flag set and
                // otherwise keeps reading.
                if ((CommunicationHelper.ExtractFrame(received.ToArray(), new BasicFrame { Header = e.frame_send.Header }, out BasicFrame reply, out _) & ExtractResult.Over) != 0)
                    return reply;
            }
            // Null when the connection closes before a whole reply has arrived.
            return null;
        };

        [Fact]
        public void OrderAuthOverTcpAndItsSecondCheck()
        {
            string tokenId = Token(cloud, "tk-linux-tcp-order", new { instructions = new[] { "country_code" } });
            var info = Info(tokenId, true, "LXT-0001");
            var collection = new AuthCollection.AuthCollection();
            AuthDataRsp data = null;
            collection.AuthDataEvent += (s, e) => data = e.AuthDataRsp;
            using (var link = ModuleLink.OverTcp("linux", Module()))
            {
                Assert.True(collection.LinuxAuth_TCP("127.0.0.1", link.Port, info, out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                JObject auth = AuthOf(cloud, data.Uuid);
                Assert.Equal((string)auth["mac"], data.Mac);
                Assert.Equal(data.Mac, link.State.Mac);
                Assert.Equal((string)auth["accessKey"], (string)link.State.Config["authKey"]);

                var issued = new { data.Mac, data.Uuid };
                // Second check with the same order info over TCP; it must report the same MAC and
                // uuid.
                Assert.True(collection.LinuxSecondCheck_TCP("127.0.0.1", link.Port, info, out retMsg, out amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                Assert.Equal(issued, new { data.Mac, data.Uuid });
            }
        }

        [Fact]
        public void TokenAuthOver4GThroughTheCallersHandlerAndItsSecondCheck()
        {
            string tokenId = Token(cloud, "tk-linux-4g-token", new { instructions = new[] { "country_code" } });
            var collection = new AuthCollection.AuthCollection();
            AuthDataRsp data = null;
            collection.AuthDataEvent += (s, e) => data = e.AuthDataRsp;
            using (var link = ModuleLink.OverTcp("linux", Module()))
            using (var client = new TcpClient("127.0.0.1", link.Port))
            {
                var info = Info(tokenId, false);
                // With a handler set, every frame goes through it over the test's own connection;
                // host and port are still passed.
                info.Linux4GHandler = Carrier(client);
                Assert.True(collection.Linux4GTokenAuth_TCP("127.0.0.1", link.Port, info, out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                JObject auth = AuthOf(cloud, data.Uuid);
                Assert.Equal(data.Mac, link.State.Mac);
                Assert.Equal((string)auth["accessKey"], (string)link.State.Config["authKey"]);
                Assert.Equal("CN", link.State.CountryCode);

                var issued = new { data.Mac, data.Uuid };
                Assert.True(collection.Linux4GTokenSecondCheck_TCP("127.0.0.1", link.Port, info, out retMsg, out amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                Assert.Equal(issued, new { data.Mac, data.Uuid });
            }
        }

        [Fact]
        public void A4GRunRidesOutOneReplyLaterThanItsTimeout()
        {
            // No country code, so the run is a plain token authorization whose timing is what this
            // test exercises.
            string tokenId = Token(cloud, "tk-linux-4g-late", new { countryCode = "" });
            using (var link = ModuleLink.OverTcp("linux", Module()))
            using (var client = new TcpClient("127.0.0.1", link.Port))
            {
                var info = Info(tokenId, false);
                var carry = Carrier(client);
                int calls = 0;
                // the first frame's reply comes after that call's timeout (1000 + 4*10 ms), every later one at once
                info.Linux4GHandler = e =>
                {
                    BasicFrame reply = carry(e);
                    // calls++ compares before it increments, so only the first call sleeps, and it
                    // sleeps after its reply is already in hand. The run must still succeed.
                    if (calls++ == 0) System.Threading.Thread.Sleep(2000);
                    return reply;
                };
                Assert.True(new AuthCollection.AuthCollection().Linux4GTokenAuth_TCP("127.0.0.1", link.Port, info, out var retMsg, out _), retMsg?.MessageDetail);
            }
        }

        [Fact]
        public void OrderAuthOver4GAndTheSecondCheckTakesTheMacOfTheSnFromTheCloud()
        {
            // An order run with every instruction and two V2 codes over 4G; the checks below
            // mirror the serial token test.
            string tokenId = Token(cloud, "tk-linux-4g-order", new
            {
                instructions = new[] { "country_code", "firmware_config", "boot_pic", "homekit", "matter" },
                instructionsV2 = new[] { new { code = "tyabijcj5y", extConfig = "YmF0dGVyeQ==" }, new { code = "tyabi3amjj", extConfig = "http://127.0.0.1/4g" } },
                firmwareConfigUrl = "lock_file.bin",
                bootPictureUrl = "boot_pic.bin"
            });
            AddHomeKit(cloud);
            using (var link = ModuleLink.OverTcp("linux", Module(new { homekitType = "2", writePskKey = true, writeFirmwareKey = "1", localAuthSign = true })))
            using (var client = new TcpClient("127.0.0.1", link.Port))
            {
                var info = Info(tokenId, true, "LX4-0001");
                info.Linux4GHandler = Carrier(client);
                var collection = new AuthCollection.AuthCollection();
                Assert.True(collection.Linux4GAuth_TCP("127.0.0.1", link.Port, info, out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                var store = link.State.Store;
                Assert.Equal(info.m_tokenInfo.result.firmwareKey, store["firmwareKey"]);
                Assert.Equal("YmF0dGVyeQ==", store["batteryCurveInformation"]);
                Assert.Equal("http://127.0.0.1/4g", store["urlAndConfig"]);
                Assert.All(new[] { "oem", "bootpicture", "homekit" }, f => Assert.True(link.State.Files[f].Checked, f));
                Assert.Equal("LX4-0001", (string)JObject.Parse(store["homekit"])["sn"]);
                Assert.Contains("\"discriminator\"", store["matterResource"]);
                // localAuthSign in the test mode makes the run write a signed local auth message.
                Assert.Contains("\"sign\"", store["localAuthSignMessage"]);
                // Zeroes the module's MAC before the second check, which must still pass by taking
                // the MAC for the SN from the cloud instead of the module.
                link.State.Mac = "000000000000";
                Assert.True(collection.Linux4GSecondCheck_TCP("127.0.0.1", link.Port, info, out retMsg, out amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
            }
        }

        [Fact]
        public void TokenAuthOverTcpFromABoundLocalAddressAndAuthorizeAuthWithTcp()
        {
            // boot_pic and matter only, with no country code.
            string tokenId = Token(cloud, "tk-linux-tcp-token", new { countryCode = "", instructions = new[] { "boot_pic", "matter" }, bootPictureUrl = "boot_pic.bin" });
            using (var link = ModuleLink.OverTcp("linux", Module()))
            {
                var info = Info(tokenId, false);
                // The run binds its connection to this local address before connecting.
                info.LocalHostName = "127.0.0.1";
                var collection = new AuthCollection.AuthCollection();
                Assert.True(collection.LinuxTokenAuth_TCP("127.0.0.1", link.Port, info, out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                Assert.True(link.State.Files["bootpicture"].Checked);
                Assert.StartsWith("-----BEGIN CERTIFICATE-----", link.State.Store["matterPaiCrt"]);
                Assert.True(collection.LinuxTokenSecondCheck_TCP("127.0.0.1", link.Port, info, out retMsg, out amount), retMsg?.MessageDetail);
            }
            string orderToken = Token(cloud, "tk-linux-tcp-authorize", new { countryCode = "" });
            using (var link = ModuleLink.OverTcp("linux", Module()))
            {
                // Authorize is a separate entry point; its progress events are collected so the
                // last code can be checked.
                var authorize = new Authorize();
                var progress = new List<int>();
                authorize.AuthProgressEvent += (s, e) => progress.Add(e.Code);
                Assert.True(authorize.AuthWithTCP("127.0.0.1", link.Port, Info(orderToken, true, "LXT-0002"), out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                Assert.Equal(CommonMsgCode.AuthOK, progress.Last());
                // The uuid written to the module must have an authorization in the cloud.
                Assert.NotNull(AuthOf(cloud, (string)link.State.Config["uuid"]));
            }
        }

        [Fact]
        public void RefusesAMissingHostOrPortAndReportsAModuleThatDoesNotAnswer()
        {
            var collection = new AuthCollection.AuthCollection();
            string tokenId = Token(cloud, "tk-linux-tcp-refused");
            // An empty host is refused with NoTcpHostOrPort.
            Assert.False(collection.LinuxTokenAuth_TCP("", 8090, Info(tokenId, false), out var retMsg, out _));
            Assert.Equal(CommonMsgCode.NoTcpHostOrPort, retMsg.Code);
            // 70000 is above the highest TCP port, 65535, so it is refused the same way.
            Assert.False(collection.Linux4GTokenAuth_TCP("127.0.0.1", 70000, Info(tokenId, false), out retMsg, out _));
            Assert.Equal(CommonMsgCode.NoTcpHostOrPort, retMsg.Code);

            // Port 0 lets the OS pick a free port. The listener accepts connections but never
            // answers, like a module that stays silent.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var info = Info(tokenId, false);
                // Two send and two receive tries, 50 ms apart, keep the silent-module run short
                // before it fails entering test mode.
                info.authConfig.LinuxConfig.EnterTestConfig = new EnterTestConfig { sendRetryTimes = 2, receiveRetryTimes = 2, receiveRetryInterval = 50 };
                Assert.False(collection.LinuxTokenAuth_TCP("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port, info, out retMsg, out _));
                Assert.Equal(AuthMsgCode.EnterTestModeFail, retMsg.Code);
                // 4G without the caller's handler: no frame reaches a module
                Assert.False(collection.Linux4GTokenAuth_TCP("127.0.0.1", 1, info, out retMsg, out _));
                Assert.Equal(AuthMsgCode.EnterTestModeFail, retMsg.Code);
            }
            finally
            {
                silent.Stop();
            }
            // After Stop nothing listens on that port, and the order run then fails with code -1.
            Assert.False(collection.LinuxAuth_TCP("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port, Info(tokenId, true, "LXT-0003"), out retMsg, out _));
            Assert.Equal(-1, retMsg.Code);
        }
    }
}
