/*
 * Drives the Bluetooth product authorization calls of an AuthCollection over a ModuleLink port,
 * whose device answers as a pass-through dongle with a BLE product behind it, while the shared
 * cloud fixture issues tokens and records authorizations. Each test makes a fresh token with
 * NewToken, runs BluetoothAuth_Product or BluetoothTokenAuth_Product with a request from Info,
 * then checks the amount, the progress codes gathered from the events, the cloud's records through
 * Auths and the product's config through Holds. Refused gathers the checks for a refused call. The
 * cloud is shared by the whole "cloud" collection, so tests keep apart by token id instead of
 * resetting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Server;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Stubs;
using ElleLin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrebex.Tests
{
    /// <summary>
    /// Finished Bluetooth products authorized through a pass-through dongle (AuthCollection.BluetoothAuth_Product,
    /// BluetoothTokenAuth_Product): the module stand-in acts as dongle plus product, the cloud stand-in issues and validates.
    /// </summary>
    [Collection("cloud")]
    public class BlePassthroughTests
    {
        /// <summary>
        /// Shared with the other tests in the "cloud" collection, so its data also holds their
        /// tokens and auths and must be filtered by token id.
        /// </summary>
        private readonly CloudFixture fixture;
        private readonly AuthCollection.AuthCollection collection = new AuthCollection.AuthCollection();
        /// <summary>
        /// xUnit builds a new instance for each test, so this list and messages start empty in
        /// every test.
        /// </summary>
        private readonly List<int> progress = new List<int>();
        private readonly List<string> messages = new List<string>();

        public BlePassthroughTests(CloudFixture fixture)
        {
            this.fixture = fixture;
            // Records every progress code in the order raised, so a test can compare the whole
            // step sequence, not just the outcome.
            collection.AuthProgressEvent += (s, e) => progress.Add(e.Code);
            collection.AuthMessageEvent += (s, e) => messages.Add(e.MessageDetail);
        }

        /// <summary>A BLE token of its own with a work order, so counts and MACs start afresh.</summary>
        private string NewToken(int quota = 5)
        {
            // Eight hex characters of a new GUID give each call a token of its own, so quota, auth
            // counts and MACs never carry over from another test.
            string id = "tk-blept-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The work order is keyed "ORDER-" plus the id, the same code Info puts in orderCode,
            // so order authorization finds it; quota 0 is used to make registration fail.
            fixture.Cloud.SetToken(new JObject
            {
                ["info"] = new JObject { ["id"] = id, ["type"] = "ble", ["productId"] = "p" + id },
                ["quota"] = quota, ["macPrefix"] = "DC2309", ["snPrefix"] = "BLEPT-"
            }, "ORDER-" + id);
            return id;
        }

        /// <summary>
        /// The default SN starts with the token's snPrefix; requestId is a new GUID on every call.
        /// </summary>
        private static AuthInfoModel Info(string tokenId, string sn = "BLEPT-SN-1") => new AuthInfoModel
        {
            orderCode = "ORDER-" + tokenId,
            cloudAuthReq = new CloudAuthReqModel { tokenId = tokenId, sn = sn, requestId = Guid.NewGuid().ToString("N"), sftVersion = "1.0.0" },
            m_tokenInfo = new GetTokenInfoRspParas { result = new TokenInfo { id = tokenId } }
        };

        /// <summary>
        /// Tests call Single() on this to assert that exactly one registration reached the cloud
        /// for their token.
        /// </summary>
        private List<JObject> Auths(string tokenId) =>
            fixture.Cloud.Data["auths"].Children<JObject>().Where(a => (string)a["tokenId"] == tokenId).ToList();

        private void Refused(AuthCall call, ModuleLink link, AuthInfoModel info, int code, string detail)
        {
            // A refused call must also report an amount of 0.
            Assert.False(call(link.PortName, 9600, info, out AuthResultModel retMsg, out int amount));
            Assert.Equal(0, amount);
            Assert.Equal(code, retMsg.Code);
            // Only the start of the detail is fixed, since the returned text may carry more after
            // it.
            Assert.StartsWith(detail, retMsg.MessageDetail);
            // The failure must also have gone out through AuthMessageEvent with the same text as
            // the returned result.
            Assert.Equal(retMsg.MessageDetail, messages.Last());
        }

        /// <summary>The error text the cloud gives for a refusal code.</summary>
        private string CloudText(string code) => (string)fixture.Cloud.Data["errorCodes"][code]["zh"];

        /// <summary>The product holds what the cloud issued: uuid, key and the MAC written byte-reversed.</summary>
        private static void Holds(ModuleLink link, JObject auth)
        {
            // The cloud's accessKey is stored in the product config under "auzkey".
            Assert.Equal((string)auth["uuid"], (string)link.State.Config["uuid"]);
            Assert.Equal((string)auth["accessKey"], (string)link.State.Config["auzkey"]);
            // The config holds the MAC byte-reversed, so the cloud's MAC is reversed with the same
            // helper before comparing.
            Assert.Equal(FunctionHelper.GetReverseMac((string)auth["mac"]), (string)link.State.Config["mac"]);
            // Set by the cloud only once the product took the configuration, as the failing write
            // case shows by leaving it false.
            Assert.True((bool)auth["validated"]);
        }

        [Fact]
        public void OrderAuthorizationThroughDongleWritesTheOrdersMac()
        {
            string token = NewToken();
            using (var link = new ModuleLink("ble-passthrough"))
            {
                Assert.True(collection.BluetoothAuth_Product(link.PortName, 9600, Info(token), out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                // Read MAC, register, write key, done: all four steps in this order and nothing
                // else.
                Assert.Equal(new[] { AuthMsgCode.ReadMacOK, AuthMsgCode.RegisterOK, AuthMsgCode.WriteAuzKeyOK, CommonMsgCode.AuthOK }, progress);
                JObject auth = Auths(token).Single();
                // the first MAC of the SN's record in the work order
                string recordMac = (string)fixture.Cloud.Data["orders"].First(o => (string)o["tokenId"] == token)["records"][0]["mac"];
                // A record's mac field can list several comma-separated MACs; the authorization
                // uses the first.
                Assert.Equal(recordMac.Split(',')[0], (string)auth["mac"]);
                Holds(link, auth);
            }
        }

        [Fact]
        public void TokenAuthorizationRegistersTheProductsOwnMac()
        {
            string token = NewToken();
            using (var link = new ModuleLink("ble-passthrough", new DeviceSettings { Mac = "c8478c001122" }))
            {
                Assert.True(collection.BluetoothTokenAuth_Product(link.PortName, 9600, Info(token), out var retMsg, out int amount), retMsg?.MessageDetail);
                Assert.Equal(1, amount);
                Assert.Equal(new[] { AuthMsgCode.ReadMacOK, AuthMsgCode.RegisterOK, AuthMsgCode.WriteAuzKeyOK, CommonMsgCode.AuthOK }, progress);
                JObject auth = Auths(token).Single();
                // The product reports its MAC in lower case and the cloud records it upper-case.
                Assert.Equal("C8478C001122", (string)auth["mac"]);
                Holds(link, auth);

                // the handler overload passes through the same way: the product answers its MAC read
                var server = new CommunicationServerBuilder().UseSerialPort(new ComPortParas { PortName = link.PortName, BaudRate = 9600 })
                    .Build<BluetoothPassthroughComServer>();
                string mac = null;
                server.Start();
                // Command 0x13 is the product's MAC read; the handler keeps the first reply and
                // returns Break to stop waiting, and Stop runs even if the send throws.
                try { Assert.True(server.SendData<object, ReadMacRsp>(0x13, null, r => { mac = r?.Mac; return CommunicationServer.ReceiveControl.Break; }, 1, 3, 300)); }
                finally { server.Stop(); }
                // The raw reply keeps the product's lower-case MAC.
                Assert.Equal("c8478c001122", mac);
            }
        }

        [Fact]
        public void MultiFirmwareOrderTakesTheFirstMixedMacAndRefusesWithoutOne()
        {
            string token = NewToken();
            using (var link = new ModuleLink("ble-passthrough"))
            {
                var info = Info(token);
                info.isMultiFirmwareFlag = true;
                info.multiFirmwareRsp.MixMacs = new string[0];
                // With multi-firmware on and no mixed MAC, the call fails at the MAC step, before
                // anything is registered or written.
                Refused(collection.BluetoothAuth_Product, link, info, AuthMsgCode.ReadMacFail, AuthMsgCode.MultiFirmMacFail.GetCurrentCodeDesc());
                Assert.Empty(Auths(token));
                Assert.Empty(link.State.Config);

                // The same request with two mixed MACs now succeeds and registers the first one.
                info.multiFirmwareRsp.MixMacs = new[] { "DC2309ABCD01", "DC2309ABCD02" };
                Assert.True(collection.BluetoothAuth_Product(link.PortName, 9600, info, out var retMsg, out _), retMsg?.MessageDetail);
                Assert.Equal("DC2309ABCD01", (string)Auths(token).Single()["mac"]);
                Holds(link, Auths(token).Single());
            }
        }

        [Fact]
        public void OrderAuthorizationStopsAtTheStepThatFails()
        {
            // These settings make the product refuse the final configuration write; the first two
            // cases fail before that write is reached.
            using (var link = new ModuleLink("ble-passthrough", new DeviceSettings { Capability = "0001" }))
            {
                // an unknown token: the work order and MAC queries are refused
                Refused(collection.BluetoothAuth_Product, link, Info("tk-blept-none"), AuthMsgCode.ReadMacFail, "查询mac接口返回错误信息：token_not_exist，");

                // quota used up: the cloud refuses to register
                string spent = NewToken(quota: 0);
                // A quota of 0 lets the MAC step pass but makes the cloud refuse registration, so
                // the product config stays empty.
                Refused(collection.BluetoothAuth_Product, link, Info(spent), AuthMsgCode.RegisterFail, CloudText("token_quota_exhausted"));
                Assert.Empty(link.State.Config);

                // a product firmware that also needs a Bluetooth MAC refuses the configuration; nothing is validated
                string token = NewToken();
                Refused(collection.BluetoothAuth_Product, link, Info(token), AuthMsgCode.WriteAuthConfFail, CommonMsgCode.FirmwareRetFail.GetCurrentCodeDesc());
                // Registration happened, so one auth exists, but it stays unvalidated because the
                // write failed.
                Assert.False((bool)Auths(token).Single()["validated"]);
                Assert.Empty(link.State.Config);
            }
        }

        [Fact]
        public void TokenAuthorizationStopsWithoutMacOrRegistration()
        {
            // One token is reused across three links; none of them may register it.
            string token = NewToken();
            // a product that has no MAC to report
            using (var link = new ModuleLink("ble-passthrough", new DeviceSettings { Mac = "" }))
                Refused(collection.BluetoothTokenAuth_Product, link, Info(token), AuthMsgCode.ReadMacFail, CommonMsgCode.FirmwareRetFail.GetCurrentCodeDesc());
            // a Wi-Fi module on the port instead of a dongle: no pass-through reply
            using (var link = new ModuleLink("wifi"))
                Refused(collection.BluetoothTokenAuth_Product, link, Info(token), AuthMsgCode.ReadMacFail, CommonMsgCode.FirmwareRetNull.GetCurrentCodeDesc());
            // Neither a product without a MAC nor a port with no dongle gets past the MAC read, so
            // the cloud has no auth for the token.
            Assert.Empty(Auths(token));

            using (var link = new ModuleLink("ble-passthrough"))
            {
                // an unknown token, then no cloud at all
                Refused(collection.BluetoothTokenAuth_Product, link, Info("tk-blept-none"), AuthMsgCode.RegisterFail, CloudText("token_not_exist"));
                // BaseUrl is static and shared with every other test, so it is saved here and
                // restored in finally even when an assertion throws.
                string url = CalrebexCloudIf.BaseUrl;
                try
                {
                    // Points the cloud client at a local port where no cloud answers, so
                    // registration fails with the network message.
                    CalrebexCloudIf.BaseUrl = "http://127.0.0.1:9";
                    Refused(collection.BluetoothTokenAuth_Product, link, Info(token), AuthMsgCode.RegisterFail, CommonMsgCode.PleaseCheckNet.GetCurrentCodeDesc());
                }
                finally
                {
                    CalrebexCloudIf.BaseUrl = url;
                }
                // After both failed registrations nothing was written to the product.
                Assert.Empty(link.State.Config);
            }
        }
    }
}
