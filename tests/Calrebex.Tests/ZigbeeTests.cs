/*
 * Exercises the Zigbee and PLC entry points of AuthCollection. Each test registers a token of its
 * own with Token and builds the caller's AuthInfoModel with Info, either in token form or in order
 * form with ORDER-, SN- and req- ids. It then opens a ModuleLink through Module and calls an
 * AuthCall method through Run or Fails. The constructor hooks the progress and message events of
 * one AuthCollection into lists, so tests assert the exact sequence of progress codes as well as
 * the result. Authorizations are read back from the shared cloud data by token id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Conf;
using Calrebex.AuthCollection.Model;
using Calrebex.Stubs;
using ElleLin;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Calrebex.Tests
{
    /// <summary>
    /// Zigbee and PLC authorization (ZigbeeAuthBase through ZigbeeAuthBll and ZigbeeComServer) against the module
    /// stand-in on a serial link and the cloud stand-in.
    /// </summary>
    [Collection("cloud")]
    public class ZigbeeTests
    {
        // Test-mode flag bytes after the channel: 0x2D = start, PID write, SN (firmware key), auth key, country code V2;
        // 0x02 = none of them (bit 1 switches the PID write off).
        const string AllSteps = "2D", NoSteps = "02";

        /// <summary>
        /// xUnit creates a new instance for each test, so auth, progress and messages start fresh
        /// every time while the cloud fixture is shared.
        /// </summary>
        readonly CloudFixture fixture;
        readonly AuthCollection.AuthCollection auth = new AuthCollection.AuthCollection();
        readonly List<int> progress = new List<int>();
        readonly List<string> messages = new List<string>();

        public ZigbeeTests(CloudFixture fixture)
        {
            this.fixture = fixture;
            // Progress records e.Code rather than a percentage, so the lists are compared with
            // AuthMsgCode and CommonMsgCode values.
            auth.AuthProgressEvent += (s, e) => progress.Add(e.Code);
            auth.AuthMessageEvent += (s, e) => messages.Add(e.Message);
        }

        /// <summary>A token of its own for each case (ids start with zigbee-), with an order ORDER-{id}.</summary>
        JObject Token(string id, string type = "zigbee", int quota = 10, string countryCode = "CN")
        {
            // Every field is derived from id and type, e.g. id zigbee-token gives productId
            // pzigbee-token, fingerprint fp_zigbee and order ORDER-zigbee-token; quota defaults to
            // 10.
            var token = new JObject
            {
                ["info"] = new JObject
                {
                    ["id"] = id, ["type"] = type, ["productId"] = "p" + id, ["moduleModelChip"] = "EFR32MG21",
                    ["firmwareVersion"] = "1.0.0", ["fingerprint"] = "fp_" + type, ["countryCode"] = countryCode,
                    ["powerParamFileUrl"] = "power_param.txt"
                },
                ["quota"] = quota, ["macPrefix"] = "DC2306"
            };
            fixture.Cloud.SetToken(token, "ORDER-" + id);
            return token;
        }

        /// <summary>
        /// With order false, orderCode and sn are empty; with order true they become ORDER-id and
        /// SN-id. The token info is fetched (interface "2.0") when Info runs.
        /// </summary>
        static AuthInfoModel Info(string tokenId, bool order = false) => new AuthInfoModel
        {
            orderCode = order ? "ORDER-" + tokenId : "",
            cloudAuthReq = new CloudAuthReqModel { tokenId = tokenId, sftVersion = "1.0.0", sn = order ? "SN-" + tokenId : "", requestId = "req-" + tokenId },
            m_tokenInfo = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = tokenId }, "2.0")
        };

        /// <summary>
        /// By default a zigbee module with AllSteps and firmware 1.0.0; FirmVer 9.9.9 is used to
        /// make the fingerprint fail.
        /// </summary>
        static ModuleLink Module(string capability = AllSteps, string protocol = "zigbee", string firmVer = "1.0.0") =>
            new ModuleLink(protocol, new DeviceSettings { FirmVer = firmVer, Capability = capability });

        /// <summary>
        /// Single throws unless the token has exactly one authorization; the PLC test authorizes
        /// its token twice and uses Last instead.
        /// </summary>
        JObject Issued(string tokenId) => fixture.Cloud.Data["auths"].Children<JObject>().Single(a => (string)a["tokenId"] == tokenId);

        /// <summary>
        /// Always runs at 115200 baud; on a mismatch the assertion message shows code, message and
        /// detail, and ?. allows a null result.
        /// </summary>
        static int Run(AuthCall call, string port, AuthInfoModel info, bool expected)
        {
            bool ok = call(port, 115200, info, out AuthResultModel retMsg, out int amount);
            Assert.True(expected == ok, retMsg?.Code + " " + retMsg?.Message + " " + retMsg?.MessageDetail);
            return amount;
        }

        /// <summary>
        /// A failure must return the given code, its current description as Message, the same text
        /// as the last message event, and amount 0.
        /// </summary>
        void Fails(AuthCall call, string port, AuthInfoModel info, int code)
        {
            Assert.False(call(port, 115200, info, out AuthResultModel retMsg, out int amount));
            Assert.Equal(code, retMsg.Code);
            Assert.Equal(CodeDescription.GetCurrentCodeDesc(code), retMsg.Message);
            Assert.Equal(retMsg.Message, messages.Last());
            Assert.Equal(0, amount);
        }

        [Fact]
        public void ZigbeeTokenAuthWritesTheModuleAndValidatesWithTheCloud()
        {
            Token("zigbee-token");
            using (var link = Module())
            {
                // Progress shows two passes: writing PID, auth key and country code, then a second
                // test-mode entry that reads back country code and PID, fetches and writes the
                // firmware key, and reads the auth key.
                Assert.Equal(1, Run(auth.ZigbeeTokenAuth, link.PortName, Info("zigbee-token"), true));
                var issued = Issued("zigbee-token");
                Assert.True((bool)issued["validated"]);
                Assert.Equal((string)issued["uuid"], link.State.Uuid);
                Assert.Equal((string)issued["accessKey"], link.State.AuthKey);
                Assert.Equal("pzigbee-token", link.State.Store["PID"]);
                // CountryCodeV2 must equal the content of files/power_param.txt, the token's
                // powerParamFileUrl.
                Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files", "power_param.txt")), link.State.CountryCodeV2);
                // The firmware key on the module must be the sign the cloud returns for this MAC
                // and firmware name calrebex_zigbee.
                var sign = CalrebexCloudIf.GetModuleSign(new GetModuleSignReqParas { tokenId = "zigbee-token", mac = link.State.Mac, firmwareName = "calrebex_zigbee" }, "1.0");
                Assert.Equal(sign.result.sign, link.State.Store["firmwareKey"]);
                Assert.Equal(new[]
                {
                    AuthMsgCode.EnterTestModeOK, AuthMsgCode.FingerprintOK, AuthMsgCode.GetMacOK, AuthMsgCode.WritePidOK, AuthMsgCode.ReadPidOK,
                    AuthMsgCode.RegisterOK, AuthMsgCode.WriteAuzkeyOK, AuthMsgCode.WriteCountryCodeOK, AuthMsgCode.ReadCountCodeOK,
                    AuthMsgCode.EnterTestModeOK, AuthMsgCode.ReadCountCodeOK, AuthMsgCode.ReadPidOK, AuthMsgCode.GetFirmwareKeyOK,
                    AuthMsgCode.WriteFirmwareKeyOK, AuthMsgCode.ReadAuzkeyOK, CommonMsgCode.AuthOK
                }, progress);
            }
        }

        [Fact]
        public void ZigbeeOrderAuthRegistersTheSnAndPassesItsSecondCheck()
        {
            Token("zigbee-order");
            using (var link = Module())
            {
                Assert.Equal(1, Run(auth.ZigbeeAuth, link.PortName, Info("zigbee-order", true), true));
                var issued = Issued("zigbee-order");
                Assert.Equal("SN-zigbee-order", (string)issued["sn"]);
                Assert.Equal("req-zigbee-order", (string)issued["requestId"]);
                Assert.Equal((string)issued["accessKey"], link.State.AuthKey);
                // after the second test mode the order form reads neither country code nor PID again
                Assert.Equal(new[] { AuthMsgCode.EnterTestModeOK, AuthMsgCode.GetFirmwareKeyOK },
                    progress.SkipWhile(c => c != AuthMsgCode.ReadCountCodeOK).Skip(1).Take(2));

                // Cleared so that the second check's sequence is compared on its own.
                progress.Clear();
                Assert.Equal(1, Run(auth.ZigbeeSecondCheck, link.PortName, Info("zigbee-order", true), true));
                Assert.Equal(new[] { AuthMsgCode.EnterTestModeOK, AuthMsgCode.GetMacOK, AuthMsgCode.ReadPidOK, AuthMsgCode.ReadAuzkeyOK, CommonMsgCode.SecondCheckOK }, progress);
            }
        }

        [Fact]
        public void TokenSecondCheckPassesAnAuthorizedModuleAndRefusesBlankOnes()
        {
            Token("zigbee-second");
            using (var link = Module())
            {
                // The module is authorized first so the token second check has a PID and key to
                // read.
                Run(auth.ZigbeeTokenAuth, link.PortName, Info("zigbee-second"), true);
                Assert.Equal(1, Run(auth.ZigbeeTokenSecondCheck, link.PortName, Info("zigbee-second"), true));
                Assert.Equal(CommonMsgCode.SecondCheckOK, progress.Last());
            }
            using (var blank = Module())
                Fails(auth.ZigbeeTokenSecondCheck, blank.PortName, Info("zigbee-second"), AuthMsgCode.ReadPidFail);
            // no PID and no key to read: the cloud knows no authorization of this MAC
            Token("zigbee-second-blank");
            // The blank AllSteps module above stops at ReadPidFail; with NoSteps the run gets as
            // far as cloud validation and fails there.
            using (var blank = Module(NoSteps))
                Fails(auth.ZigbeeTokenSecondCheck, blank.PortName, Info("zigbee-second-blank"), AuthMsgCode.AuthValidatenFail);
        }

        [Fact]
        public void PlcTokenAndOrderAuthAndTheirSecondChecks()
        {
            // a PLC module in resume mode with PID write and auth key only; its token has no country code
            Token("zigbee-plc", "plc", countryCode: "");
            using (var link = Module("08", "plc"))
            {
                Assert.Equal(1, Run(auth.PlcTokenAuth, link.PortName, Info("zigbee-plc"), true));
                Assert.Equal(1, Run(auth.PlcTokenSecondCheck, link.PortName, Info("zigbee-plc"), true));
                // amount is 2 in the order forms, after the token-form authorization made just
                // before.
                Assert.Equal(2, Run(auth.PlcAuth, link.PortName, Info("zigbee-plc", true), true));
                Assert.Equal(2, Run(auth.PlcSecondCheck, link.PortName, Info("zigbee-plc", true), true));
                Assert.DoesNotContain(AuthMsgCode.WriteCountryCodeOK, progress);
                Assert.DoesNotContain(AuthMsgCode.GetFirmwareKeyOK, progress);
                Assert.Equal("pzigbee-plc", link.State.Store["PID"]);
                // The token now has two authorizations, so Last picks the newer, which must match
                // the module's key.
                Assert.Equal((string)fixture.Cloud.Data["auths"].Children<JObject>().Last(a => (string)a["tokenId"] == "zigbee-plc")["accessKey"], link.State.AuthKey);
            }
        }

        [Fact]
        public void FirmwareConfigInstructionAndStackedBoardsSwitchOnTheirSteps()
        {
            var token = Token("zigbee-config", countryCode: "");
            // Replaces the instruction list with firmware_config only, pointing at
            // files/firmware_config.json.
            token["info"]["instructionsV2"] = new JArray(new JObject { ["code"] = "firmware_config" });
            token["info"]["firmwareConfigUrl"] = "firmware_config.json";
            using (var link = Module(NoSteps))
            {
                var info = Info("zigbee-config");
                info.LaminatedBoardsEnable = true;
                // A random runId names the stacked-board file below, so separate runs write
                // separate files.
                info.runId = new Random().Next(1, int.MaxValue);
                Run(auth.ZigbeeTokenAuth, link.PortName, info, true);
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files", "firmware_config.json")), link.State.Files["config"].Data);
                Assert.Contains(AuthMsgCode.WriteOEMFileOK, progress);
                Assert.Contains(AuthMsgCode.ReadConfFileOK, progress);
                // With NoSteps none of these write or fetch steps may appear, even though the
                // config-file steps did.
                foreach (int off in new[] { AuthMsgCode.WritePidOK, AuthMsgCode.WriteAuzkeyOK, AuthMsgCode.WriteCountryCodeOK, AuthMsgCode.GetFirmwareKeyOK })
                    Assert.DoesNotContain(off, progress);
                // The stacked-board record for this run is kept under AppDataPath and must list
                // the module's MAC.
                string board = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", "StackedBoard", info.runId + ".json");
                Assert.Contains(link.State.Mac, File.ReadAllText(board));
            }
        }

        [Fact]
        public void ModuleStepsStopTheRunWithTheirCode()
        {
            Token("zigbee-err");
            // Token-form info carries no order code, so ZigbeeAuth stops with NoOrderCode; no link
            // exists on COM9.
            Fails(auth.ZigbeeAuth, "COM9", Info("zigbee-err"), CommonMsgCode.NoOrderCode);
            using (var link = Module(firmVer: "9.9.9"))
                Fails(auth.ZigbeeTokenAuth, link.PortName, Info("zigbee-err"), AuthMsgCode.FingerprintFail);
            using (var link = Module())
            {
                var info = Info("zigbee-err");
                // With standardPlateMaking set, the zigbee token run is refused with
                // NotSupportStandardplatemaking.
                info.standardPlateMaking = true;
                Fails(auth.ZigbeeTokenAuth, link.PortName, info, AuthMsgCode.NotSupportStandardplatemaking);
            }
            // Capability "00" makes the country code write fail.
            using (var link = Module("00"))
                Fails(auth.ZigbeeTokenAuth, link.PortName, Info("zigbee-err"), AuthMsgCode.WriteCountryCodeFail);
            var phy = Token("zigbee-phy");
            phy["info"]["moduleModelChip"] = "PHY6225";
            using (var link = Module())
            {
                // With the PHY6225 chip, a MAC of all f digits makes reading the MAC fail with
                // Phy6225GetMacFail.
                link.State.Mac = "ffffffffffffffff";
                Fails(auth.ZigbeeTokenAuth, link.PortName, Info("zigbee-phy"), AuthMsgCode.Phy6225GetMacFail);
            }
            var noPid = Token("zigbee-nopid");
            // An empty productId makes the second check stop with PidIsEmpty.
            noPid["info"]["productId"] = "";
            using (var link = Module())
                Fails(auth.ZigbeeTokenSecondCheck, link.PortName, Info("zigbee-nopid"), AuthMsgCode.PidIsEmpty);
            using (var link = new ModuleLink(null))
            {
                var info = Info("zigbee-err");
                // One send attempt against a link built with null is expected to end in
                // EnterTestModeFail.
                info.authConfig.ZigbeeConfig.EnterTestConfig.sendRetryTimes = 1;
                Fails(auth.ZigbeeTokenAuth, link.PortName, info, AuthMsgCode.EnterTestModeFail);
            }
        }

        [Fact]
        public void CloudRefusalsStopTheRunWithTheirCode()
        {
            // A quota of 0 makes registration fail.
            Token("zigbee-quota", quota: 0);
            using (var link = Module())
                Fails(auth.ZigbeeTokenAuth, link.PortName, Info("zigbee-quota"), AuthMsgCode.RegisterFail);
            // structMac on the token record is refused with NotSupportStructMac.
            Token("zigbee-struct")["structMac"] = true;
            using (var link = Module())
                Fails(auth.ZigbeeTokenAuth, link.PortName, Info("zigbee-struct"), CommonMsgCode.NotSupportStructMac);
            Token("zigbee-net");
            // Info is built before the URL change, so fetching the token info still reaches the
            // cloud.
            var info = Info("zigbee-net");
            // BaseUrl is static and shared by every test, so it is saved here and restored in
            // finally even if the assertion fails.
            string cloud = CalrebexCloudIf.BaseUrl;
            try
            {
                // Nothing is expected to answer on port 1 of the loopback address, so the cloud
                // calls fail with PleaseCheckNet.
                CalrebexCloudIf.BaseUrl = "http://127.0.0.1:1";
                using (var link = Module())
                    Fails(auth.ZigbeeTokenAuth, link.PortName, info, CommonMsgCode.PleaseCheckNet);
            }
            finally
            {
                CalrebexCloudIf.BaseUrl = cloud;
            }
        }
    }
}
