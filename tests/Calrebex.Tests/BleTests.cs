/*
 * Runs whole Bluetooth authorizations and second checks through AuthCollection, and once through
 * Authorize, against a BLE module served on a ModuleLink and the CloudStandIn the collection
 * shares. Afterwards the tests read back what the module stored and what the cloud recorded.
 * NewToken registers a token with its order. Info fetches that token's info from the cloud as a
 * caller would. Module opens a link whose test-mode answer sets the capabilities. Issued and Held
 * then find the auth record by the module's uuid, or a pool record by its holder. Refused cases
 * check the code and, where given, a piece of the detail text.
 */
using System;
using System.IO;
using System.Linq;
using Calrebex.AuthCollection;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.Stubs;
using Calrebex.Stubs.Cloud;
using ElleLin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrebex.Tests
{
    /// <summary>
    /// The Bluetooth authorizations and second checks (BluetoothAuthBase over BleComServer) against the BLE module
    /// stand-in and the cloud stand-in. Each test makes its own token and order, so amounts and pools are its own.
    /// </summary>
    [Collection("cloud")]
    public class BleTests
    {
        /// <summary>
        /// This cloud comes from the collection fixture and is shared by every test in the
        /// collection. That is why each test registers a fresh token.
        /// </summary>
        private readonly CloudStandIn cloud;

        public BleTests(CloudFixture fixture)
        {
            cloud = fixture.Cloud;
        }

        /// <summary>A new BLE token, with its order "O" + id, carrying these instructions ("code" or "code=extConfig").</summary>
        private string NewToken(bool structMac, int quota, params string[] instructions)
        {
            // Eight hex digits of a new Guid keep ids apart between tests. The product id "p"+id
            // and the order "O"+id are derived from this id.
            string id = "ble-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Each instruction is split on its first '=' only. For example,
            // "tyabixnwkd={\"cal\":42}" gives code tyabixnwkd with that JSON as extConfig, while
            // "find_my" gives an empty extConfig. structMac decides whether the cloud hands out a
            // MAC pair.
            cloud.SetToken(new JObject
            {
                ["info"] = new JObject
                {
                    ["id"] = id, ["type"] = "ble", ["productId"] = "p" + id, ["firmwareVersion"] = "1.0.0", ["fingerprint"] = "fp_ble",
                    ["countryCode"] = "CN", ["test"] = false, ["firmwareConfigUrl"] = "ble_firmware_config.json",
                    ["instructionsV2"] = new JArray(instructions.Select(i => i.Split(new[] { '=' }, 2))
                        .Select(p => new JObject { ["code"] = p[0], ["extConfig"] = p.Length > 1 ? p[1] : "" }))
                },
                ["quota"] = quota, ["macPrefix"] = "DC23B1", ["snPrefix"] = "BLE-", ["certificate"] = false, ["structMac"] = structMac
            }, "O" + id);
            return id;
        }

        /// <summary>What a caller passes for the token's order and this SN; the firmware fingerprint is read only when asked.</summary>
        private static AuthInfoModel Info(string tokenId, string sn, bool fingerprint = false)
        {
            // The token info is read back from the cloud (version "2.0"), so the run sees exactly
            // what NewToken registered. requestId is "req-"+sn, so even an empty SN gives a
            // non-null request id.
            var info = new AuthInfoModel
            {
                orderCode = "O" + tokenId,
                cloudAuthReq = new CloudAuthReqModel { tokenId = tokenId, sn = sn, requestId = "req-" + sn, sftVersion = "1.0.0" },
                m_tokenInfo = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = tokenId }, "2.0"),
            };
            // Only the Bluetooth section of authConfig is touched. With this flag on, a firmware
            // version that differs from the token's is refused, as
            // ModuleAndCloudRefusalsStopTheRun shows.
            info.authConfig.Bluetooth.getFirmwareFinger = fingerprint;
            return info;
        }

        /// <summary>The BLE module stand-in on a serial link; capability is what it answers on entering test mode (hex).</summary>
        private static ModuleLink Module(string capability) =>
            new ModuleLink("ble", new DeviceSettings { FirmName = "standin_ble", FirmVer = "1.0.0", Capability = capability });

        /// <summary>
        /// Single throws unless exactly one auth record carries this uuid, so a duplicate issue
        /// also fails the test.
        /// </summary>
        private JObject Issued(string uuid) => cloud.Data["auths"].Children<JObject>().Single(a => (string)a["uuid"] == uuid);

        /// <summary>
        /// Token runs hold pool records as "uuid:"+uuid, and order runs hold them as "sn:"+SN.
        /// </summary>
        private JObject Held(string pool, string holder) => cloud.Data[pool].Children<JObject>().Single(r => (string)r["assignedTo"] == holder);

        /// <summary>
        /// Swaps the byte order of a hex string; for example, "A1B2C3" becomes "C3B2A1". The
        /// module's config holds MACs in the reverse of the cloud record's order.
        /// </summary>
        private static string Reversed(string mac) => string.Concat(Enumerable.Range(0, mac.Length / 2).Reverse().Select(i => mac.Substring(i * 2, 2)));

        private static void Ok(bool ok, AuthResultModel ret, int amount, int expectedAmount)
        {
            // The assertion message carries the code and detail, so a failing run shows why it
            // failed.
            Assert.True(ok, ret?.Code + " " + ret?.MessageDetail);
            Assert.Equal(expectedAmount, amount);
        }

        private static void Refused(bool ok, AuthResultModel ret, int amount, int code, string detail = null)
        {
            Assert.False(ok);
            Assert.Equal(0, amount);
            Assert.Equal(code, ret.Code);
            // The detail is matched as a substring, so only the given piece has to appear.
            if (detail != null) Assert.Contains(detail, ret.MessageDetail);
        }

        [Fact]
        public void OrderAuthThenSecondCheck()
        {
            // With quota 5 and no instructions, the run only registers, writes the key and MAC,
            // and validates.
            string token = NewToken(false, 5);
            using (var link = Module("00"))
            {
                var c = new AuthCollection.AuthCollection();
                // The last progress value and the auth data are captured from the events. Progress
                // must end at 100.
                int last = 0;
                AuthDataRsp data = null;
                c.AuthProgressEvent += (s, e) => last = e.Progress;
                c.AuthDataEvent += (s, e) => data = e.AuthDataRsp;
                var info = Info(token, "BLE-SN-1", true);

                // An order run with the firmware fingerprint read enabled. Authorizing one module
                // gives amount 1.
                Ok(c.BluetoothAuth(link.PortName, 9600, info, out var ret, out int amount), ret, amount, 1);
                JObject issued = Issued(link.State.Uuid);
                // The module keeps the cloud's access key and the issued MAC, byte-reversed. The
                // record is marked validated by the end of the run.
                Assert.Equal((string)issued["accessKey"], link.State.AuthKey);
                Assert.Equal((string)issued["mac"], Reversed((string)link.State.Config["mac"]));
                Assert.True((bool)issued["validated"]);
                Assert.Equal(100, last);
                // Anonymous objects compare member by member, so this one assert checks both the
                // MAC and the uuid from the data event.
                Assert.Equal(new { Mac = (string)issued["mac"], Uuid = link.State.Uuid }, new { data.Mac, data.Uuid });

                // The second check reuses the same link and info right after the authorization.
                Ok(c.BlueSecondCheck(link.PortName, 9600, info, out ret, out amount), ret, amount, 1);
            }
        }

        [Fact]
        public void TokenInstructionsAndCapabilitiesEachWriteTheModule()
        {
            // The second find-my config is JSON wrapping 100 'f' characters. It must reach the
            // module's findmyV2 entry unchanged.
            string calibration = "{\"cal\":12345}", findMy2 = "{\"v2\":\"" + new string('f', 100) + "\"}";
            string token = NewToken(true, 5, "short_link", "firmware_config", "find_my", "tyabigf3dx=" + findMy2, "ffs_token", "tyabixnwkd=" + calibration);
            // byte 1: pid 0x02, country 0x08, certificate 0x20; byte 2: Bluetooth MAC 0x01, certification sign 0x02
            using (var link = Module("2a03"))
            {
                var c = new AuthCollection.AuthCollection();
                var info = Info(token, "");

                // A token run with an empty SN. Each of the six instructions, and each capability
                // bit, leaves something in the module's config, store or files.
                Ok(c.BluetoothTokenAuth(link.PortName, 9600, info, out var ret, out int amount), ret, amount, 1);
                var s = link.State;
                JObject issued = Issued(s.Uuid), certificate = (JObject)cloud.Data["certificate"], key = (JObject)cloud.Data["signKey"];
                Assert.Equal("p" + token, (string)s.Config["pid"]);
                // With structMac set, the issued record holds a MAC pair. Entry 1 is the one
                // written to the module as bt_mac, reversed.
                Assert.Equal((string)issued["structMac"][1]["mac"], Reversed((string)s.Config["bt_mac"]));
                Assert.Equal((string)cloud.Data["shortLinks"].Children<JObject>().Single(l => (string)l["uuid"] == s.Uuid)["shortUrl"], s.Store["shortUrl"]);
                // The token names ble_firmware_config.json. The module must receive that file's
                // bytes from the files folder of the test output and mark them checked.
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files", "ble_firmware_config.json")), s.Files["config"].Data);
                Assert.True(s.Files["config"].Checked);
                // find_my takes a record from the findmy pool; in a token run it is held under the
                // module's uuid.
                Assert.True((bool)Held("findmy", "uuid:" + s.Uuid)["used"]);
                Assert.Equal(findMy2, s.Store["findmyV2"]);
                // The ffs record is found by the request's SN, and its bssUuid must appear inside
                // bssParas.
                Assert.Contains((string)cloud.Data["ffs"].Children<JObject>().Single(r => (string)r["serialNumber"] == info.cloudAuthReq.sn)["bssUuid"], s.Store["bssParas"]);
                Assert.Equal(calibration, s.Store["calibration"]);
                // These come from the certificate bit 0x20 and the certification-sign bit 0x02.
                // The stored sign must end with the sign key's x followed by y.
                Assert.Equal((string)certificate["certificateContent"], s.Store["deviceCertificate"]);
                Assert.Equal((string)certificate["privateKey"], s.Store["privateKey"]);
                Assert.EndsWith((string)key["x"] + (string)key["y"], s.Store["certifiedSign"]);
                Assert.Equal("CN", s.CountryCode);

                Ok(c.BlueTokenSecondCheck(link.PortName, 9600, info, out ret, out amount), ret, amount, 1);
            }
        }

        [Fact]
        public void OrderInstructionsEachWriteTheModule()
        {
            string calibration = "{\"cal\":42}";
            // An order run with homekit, find_my, ffs and calibration instructions. structMac is
            // false, so only one MAC is issued.
            string token = NewToken(false, 5, "homekit", "find_my", "ffs", "tyabixnwkd=" + calibration);
            // byte 1: country 0x08; byte 2: Bluetooth MAC 0x01 (the public MAC of the order's SN record)
            using (var link = Module("0801"))
            {
                var c = new AuthCollection.AuthCollection();
                var info = Info(token, "BLE-SN-2");

                Ok(c.BluetoothAuth(link.PortName, 9600, info, out var ret, out int amount), ret, amount, 1);
                var s = link.State;
                // The order holds exactly one SN record. Its private MAC becomes the issued MAC,
                // and its public MAC is written to the module as bt_mac, reversed.
                JObject record = (JObject)cloud.Data["orders"].Children<JObject>().Single(o => (string)o["orderCode"] == "O" + token)["records"].Single();
                Assert.Equal((string)record["macMap"]["private_mac"][0], (string)Issued(s.Uuid)["mac"]);
                Assert.Equal((string)record["macMap"]["public_mac"][0], Reversed((string)s.Config["bt_mac"]));
                // In an order run the homekit record is held by SN. Its atoken becomes the token
                // field of the module's homekit JSON.
                JObject homekit = Held("homekit", "sn:BLE-SN-2");
                Assert.True((bool)homekit["used"]);
                Assert.Equal((string)homekit["atoken"], (string)JObject.Parse(s.Store["homekit"])["token"]);
                Assert.True((bool)Held("findmy", "sn:BLE-SN-2")["used"]);
                Assert.Contains((string)Held("ffs", "sn:BLE-SN-2")["bssUuid"], s.Store["bssParas"]);
                Assert.Equal(calibration, s.Store["calibration"]);

                Ok(c.BlueSecondCheck(link.PortName, 9600, info, out ret, out amount), ret, amount, 1);
            }
        }

        [Fact]
        public void AuthorizeUsesBluetoothAuthAndRethrows()
        {
            string token = NewToken(false, 5);
            using (var link = Module("00"))
            {
                // Authorize runs a Bluetooth order authorization through AuthWithSerialPort and
                // forwards progress up to 100.
                var a = new Authorize();
                int last = 0;
                a.AuthProgressEvent += (s, e) => last = e.Progress;
                var info = Info(token, "BLE-SN-3");
                Ok(a.AuthWithSerialPort(link.PortName, 9600, info, out var ret, out int amount), ret, amount, 1);
                Assert.Equal(100, last);
            }

            // the demo's input: an empty port name and a placeholder order
            var demo = new AuthInfoModel { orderCode = "DEMO_ORDER", cloudAuthReq = new CloudAuthReqModel { requestId = "demo-req", sn = "demo-sn", sftVersion = "1.0.0" } };
            var authorize = new Authorize();
            // This refusal also raises AuthMessageEvent, which is why the throwing subscriber
            // added below is reached.
            Refused(authorize.AuthWithSerialPort("", 9600, demo, out var refused, out int none), refused, none, CommonMsgCode.NoSerialPort);
            // a failing subscriber reaches the caller of Authorize; AuthCollection turns it into AuthFail
            authorize.AuthMessageEvent += (s, e) => throw new InvalidOperationException(e.Message);
            Assert.Throws<InvalidOperationException>(() => authorize.AuthWithSerialPort("", 9600, demo, out _, out _));
            var collection = new AuthCollection.AuthCollection();
            collection.AuthMessageEvent += (s, e) => throw new InvalidOperationException(e.Message);
            // AuthCollection catches the subscriber's exception and reports AuthFail with zero
            // amount, instead of NoSerialPort.
            Refused(collection.BluetoothAuth("", 9600, demo, out refused, out none), refused, none, CommonMsgCode.AuthFail);
        }

        [Fact]
        public void OrderInputAndInstructionsAreCheckedBeforeTheModule()
        {
            // "COM9" is never opened. Every case here must be refused by an input or instruction
            // check first.
            var c = new AuthCollection.AuthCollection();
            string token = NewToken(false, 5);
            foreach (var call in new Func<AuthInfoModel, AuthResultModel>[]
            {
                i => { c.BluetoothAuth("COM9", 9600, i, out var r, out _); return r; },
                i => { c.BlueSecondCheck("COM9", 9600, i, out var r, out _); return r; },
            })
            {
                var info = Info(token, "BLE-SN-4");
                // Each case starts from a fresh Info, so only one field is missing: an empty order
                // code, a null request id, then an empty SN.
                info.orderCode = "";
                Assert.Equal(CommonMsgCode.NoOrderCode, call(info).Code);
                info = Info(token, "BLE-SN-4");
                info.cloudAuthReq.requestId = null;
                Assert.Equal(CommonMsgCode.NoRequestId, call(info).Code);
                // Order runs need an SN. Token runs in this class pass "" and are still accepted.
                Assert.Equal(CommonMsgCode.NoSnCode, call(Info(token, "")).Code);
            }
            // A token whose instructions include "matter" is refused with DismatchInstruction, and
            // the detail names that instruction.
            Refused(c.BluetoothTokenAuth("COM9", 9600, Info(NewToken(false, 5, "find_my", "matter"), ""), out var ret, out int amount), ret, amount,
                CommonMsgCode.DismatchInstruction, "matter");
        }

        [Fact]
        public void InstructionAndMacRulesStopTheRun()
        {
            using (var link = Module("00"))
            {
                var c = new AuthCollection.AuthCollection();
                // homekit is accepted in an order run but refused in a token run.
                Refused(c.BluetoothTokenAuth(link.PortName, 9600, Info(NewToken(false, 5, "homekit"), ""), out var ret, out int amount), ret, amount,
                    AuthMsgCode.NotSupportTokenHomkit);
                // tyabigf3dx with "{}" as its config gives FindMyConfigFail.
                Refused(c.BluetoothTokenAuth(link.PortName, 9600, Info(NewToken(false, 5, "tyabigf3dx={}"), ""), out ret, out amount), ret, amount,
                    AuthMsgCode.FindMyConfigFail);
                // the cloud gives a pair of MACs to a firmware that takes one, through either register call
                Refused(c.BluetoothTokenAuth(link.PortName, 9600, Info(NewToken(true, 5), ""), out ret, out amount), ret, amount,
                    AuthMsgCode.Bt_FirmwareSupportOnlyOneMac);
                Refused(c.BluetoothAuth(link.PortName, 9600, Info(NewToken(true, 5), "BLE-SN-5"), out ret, out amount), ret, amount,
                    AuthMsgCode.Bt_FirmwareSupportOnlyOneMac);
                // a firmware that needs a Bluetooth MAC refuses a token run that has none to give
                link.State.Settings.Capability = "0001";
                // With structMac false the token gives no MAC pair, so writing the config fails.
                Refused(c.BluetoothTokenAuth(link.PortName, 9600, Info(NewToken(false, 5), ""), out ret, out amount), ret, amount,
                    AuthMsgCode.WriteAuthConfFail, "双MAC");
            }
        }

        [Fact]
        public void ModuleAndCloudRefusalsStopTheRun()
        {
            // An empty capability answer is not accepted on entering test mode, so the run fails
            // at that first step.
            using (var link = Module(""))
            {
                var c = new AuthCollection.AuthCollection();
                var info = Info(NewToken(false, 5), "BLE-SN-6", true);
                // Small send and receive retry counts keep this failure short.
                info.authConfig.Bluetooth.EnterTestConfig = new EnterTestConfig { sendRetryTimes = 2, receiveRetryTimes = 2, receiveRetryInterval = 10 };
                Refused(c.BluetoothAuth(link.PortName, 9600, info, out var ret, out int amount), ret, amount, AuthMsgCode.EnterTestModeFail);

                // Once test mode answers, firmware 0.9.0 against the token's 1.0.0, with the
                // fingerprint read on, gives FingerprintFail. The detail quotes the version read.
                link.State.Settings.Capability = "00";
                link.State.Settings.FirmVer = "0.9.0";
                Refused(c.BluetoothAuth(link.PortName, 9600, info, out ret, out amount), ret, amount, AuthMsgCode.FingerprintFail, "FirmwareRead:0.9.0");

                // With quota 0, the cloud refuses registration and the detail holds its quota
                // text.
                info = Info(NewToken(false, 0), "");
                Refused(c.BluetoothTokenAuth(link.PortName, 9600, info, out ret, out amount), ret, amount, AuthMsgCode.RegisterFail, "令牌授权数量已用完");
                // nothing was written, so the cloud knows no uuid of this module
                Refused(c.BlueTokenSecondCheck(link.PortName, 9600, info, out ret, out amount), ret, amount, AuthMsgCode.AuthValidatenFail, "授权码不存在");
            }
        }
    }
}
