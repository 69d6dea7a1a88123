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
using Xunit.Abstractions;

namespace Calrebex.Tests
{
    [Collection("cloud")]
    public class WifiTests
    {
        private readonly CloudFixture fixture;
        private readonly ITestOutputHelper output;

        public WifiTests(CloudFixture fixture, ITestOutputHelper output)
        {
            this.fixture = fixture;
            this.output = output;
            AuthBaseInfo.AppDataPath = Path.Combine(Path.GetTempPath(), "calrebex-tests");
            Assert.True(CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = "your_userName", password = "your_password" }, "1.0").success);
        }

        delegate bool AuthCall(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount);

        private static AuthInfoModel Token(string tokenId, string sn = "") => new AuthInfoModel
        {
            cloudAuthReq = new CloudAuthReqModel { sftVersion = "1.0.0", tokenId = tokenId, sn = sn },
            m_tokenInfo = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = tokenId }, "2.0"),
        };

        private static AuthInfoModel Order(string orderCode, string tokenId, string sn)
        {
            var info = Token(tokenId, sn);
            info.orderCode = orderCode;
            info.cloudAuthReq.requestId = "req-" + sn;
            return info;
        }

        private JObject Issued(string tokenId, string mac) =>
            fixture.Cloud.Data["auths"].Children<JObject>().Last(a => (string)a["tokenId"] == tokenId && (string)a["mac"] == mac.ToUpperInvariant());

        private int Validated(string tokenId) =>
            fixture.Cloud.Data["auths"].Count(a => (string)a["tokenId"] == tokenId && (bool)a["validated"]);

        private bool Run(AuthCall call, ModuleLink link, AuthInfoModel info, out AuthResultModel ret, out int amount)
        {
            bool ok = call(link.PortName, 9600, info, out ret, out amount);
            output.WriteLine($"ok={ok} code={ret?.Code} {ret?.Message} {ret?.MessageDetail} amount={amount}");
            output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(link.State));
            return ok;
        }

        [Fact]
        public void TokenAuthorizationOfAModule()
        {
            using (var link = new ModuleLink("wifi", new DeviceSettings { Capability = "03", Mac = "a0b1c2000001" }))
            {
                var auth = new AuthCollection.AuthCollection();
                var progress = new List<int>();
                var frames = new List<Calrebex.Model.ComLogInfo>();
                auth.AuthProgressEvent += (s, e) => progress.Add(e.Progress);
                auth.AuthLogEvent += (s, e) => frames.Add(e.LogData);
                Assert.True(Run(auth.WifiTokenAuth, link, Token("tk-wifi"), out _, out int amount));

                JObject issued = Issued("tk-wifi", "a0b1c2000001");
                Assert.Equal(Validated("tk-wifi"), amount);
                Assert.True((bool)issued["validated"]);
                Assert.Equal((string)issued["uuid"], link.State.Uuid);
                Assert.Equal((string)issued["accessKey"], link.State.AuthKey);
                Assert.Equal((string)issued["mac"], link.State.Mac);
                Assert.Equal(100, progress.Last());
                Assert.Contains(frames, f => f.OpType == Calrebex.Model.OperateType.Send);
                Assert.Contains(frames, f => f.OpType == Calrebex.Model.OperateType.Receive);
            }
        }

        [Fact]
        public void OrderAuthorizationConsumesTheQuotaUntilItIsUsedUp()
        {
            var auth = new AuthCollection.AuthCollection();
            using (var link = new ModuleLink("wifi", new DeviceSettings { Mac = "a0b1c2000002" }))
            {
                Assert.True(Run(auth.WifiAuth, link, Order("ORDER-QUOTA1", "tk-quota1", "SN-Q1"), out _, out int amount));
                Assert.Equal(1, amount);
                Assert.Equal((string)Issued("tk-quota1", "a0b1c2000002")["uuid"], link.State.Uuid);
            }
            using (var link = new ModuleLink("wifi", new DeviceSettings { Mac = "a0b1c2000003" }))
            {
                Assert.False(Run(auth.WifiAuth, link, Order("ORDER-QUOTA1", "tk-quota1", "SN-Q2"), out AuthResultModel ret, out int amount));
                Assert.Equal(AuthMsgCode.RegisterFail, ret.Code);
                Assert.Null(link.State.Uuid);
            }
        }

        [Fact]
        public void SecondCheckPassesForAnAuthorizedModuleAndFailsForABlankOne()
        {
            var auth = new AuthCollection.AuthCollection();
            using (var link = new ModuleLink("wifi", new DeviceSettings { Capability = "03", Mac = "a0b1c2000004" }))
            {
                Assert.True(Run(auth.WifiTokenAuth, link, Token("tk-wifi"), out _, out _));
                Assert.True(Run(auth.WifiTokenSecondCheck, link, Token("tk-wifi"), out _, out int amount));
                Assert.Equal(Validated("tk-wifi"), amount);
                Assert.True(Run(auth.WifiSecondCheck, link, Order("ORDER-WIFI", "tk-wifi", "SN-W4"), out _, out amount));
            }
            using (var link = new ModuleLink("wifi", new DeviceSettings { Capability = "03", Mac = "a0b1c2000005" }))
            {
                Assert.False(Run(auth.WifiTokenSecondCheck, link, Token("tk-wifi"), out AuthResultModel ret, out int amount));
                Assert.Equal(AuthMsgCode.AuthValidatenFail, ret.Code);
            }
        }

        [Fact]
        public void InstructionSteps()
        {
            var auth = new AuthCollection.AuthCollection();
            var sw = System.Diagnostics.Stopwatch.StartNew(); auth.AuthProgressEvent += (s, e) => output.WriteLine($"progress {sw.ElapsedMilliseconds} {e.Progress} {e.Code} {e.Message}");
            using (var link = new ModuleLink("wifi", new DeviceSettings { Capability = "03", Mac = "a0b1c2000010", Store = { ["imei"] = "860000000000010" } }))
            {
                Assert.True(CalrebexCloudIf.ReportIMEI(new ReportIMEIReq { orderCode = "ORDER-WIFI-INSTR", sn = "SN-I1", imei = "860000000000010" }, "1.0").success);
                Run(auth.WifiAuth, link, Order("ORDER-WIFI-INSTR", "tk-wifi-instr", "SN-I1"), out _, out _);
                Run(auth.WifiSecondCheck, link, Order("ORDER-WIFI-INSTR", "tk-wifi-instr", "SN-I1"), out _, out _);
            }
            using (var link = new ModuleLink("wifi", new DeviceSettings { Capability = "03", Mac = "a0b1c2000011" }))
            {
                var info = Token("tk-wifi-instr", "SN-I2");
                info.orderCode = "ORDER-WIFI-INSTR";
                Run(auth.WifiTokenAuth, link, info, out _, out _);
                Run(auth.WifiTokenSecondCheck, link, info, out _, out _);
            }
        }

        /// <summary>A token like tk-wifi with these instructions (code, extConfig), registered with the cloud stand-in.</summary>
        private AuthInfoModel NewToken(string id, string sn, params (string code, string ext)[] instructions)
        {
            var token = (JObject)fixture.Cloud.Data["tokens"].First(t => (string)t["info"]["id"] == "tk-wifi").DeepClone();
            token["info"]["id"] = id;
            token["info"]["instructions"] = new JArray(instructions.Select(i => i.code));
            token["info"]["instructionsV2"] = new JArray(instructions.Select(i => new JObject { ["code"] = i.code, ["extConfig"] = i.ext }));
            fixture.Cloud.SetToken(token, "ORDER-" + id);
            return Token(id, sn);
        }

        [Fact]
        public void TokenInstructionStepsV2()
        {
            var auth = new AuthCollection.AuthCollection();
            var sw = System.Diagnostics.Stopwatch.StartNew(); auth.AuthProgressEvent += (s, e) => output.WriteLine($"progress {sw.ElapsedMilliseconds} {e.Progress} {e.Code} {e.Message}");
            string dns = new JObject { ["private_cloud_dns_config"] = fixture.Cloud.Data["registerCenter"].ToString(Newtonsoft.Json.Formatting.None) }.ToString();
            var info = NewToken("tk-wifi-v2", "", ("matter", ""), ("sweeper_local_auth_sign", ""), ("lock_boot_pic", ""), ("ffs_token", ""),
                ("tyabi9jap4", dns), ("tyabimydvc", "{\"mode\":1}"));
            var settings = new DeviceSettings
            {
                Capability = "03005000", Mac = "a0b1c2000020",
                Store = { ["publicKeyMatter"] = "{\"publicKeyMatter\":\"04matterkey\",\"crc32PublicKeyMatter\":1}", ["localAuthSignHash"] = "0011223344" }
            };
            using (var link = new ModuleLink("wifi", settings))
            {
                Run(auth.WifiTokenAuth, link, info, out _, out _);
                Run(auth.WifiTokenSecondCheck, link, info, out _, out _);
            }
        }

        [Fact]
        public void ErrorPaths()
        {
            var auth = new AuthCollection.AuthCollection();
            Assert.False(auth.WifiTokenAuth("", 9600, Token("tk-wifi"), out AuthResultModel ret, out _));
            Assert.Equal(CommonMsgCode.NoSerialPort, ret.Code);
            using (var link = new ModuleLink("wifi", new DeviceSettings { FirmVer = "9.9.9" }))
            {
                Assert.False(Run(auth.WifiTokenAuth, link, Token("tk-wifi"), out ret, out _));
                Assert.Equal(AuthMsgCode.FingerprintFail, ret.Code);
            }
        }
    }
}
