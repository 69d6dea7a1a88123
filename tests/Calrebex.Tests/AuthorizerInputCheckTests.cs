/*
 * Drives every serial and TCP authorize and second-check call of AuthCollection through the
 * AuthCall delegate, each time with input that lacks exactly one required part, and checks the
 * refusal. Each loop runs three cases per call: no target, no request, then a request without a
 * software version. Because only one part is missing in each case, the returned code shows which
 * check refused it. Refused asserts the false return, a zero amount, the expected code, and the
 * message CodeDescription gives for that code.
 */
using Calrebex.AuthCollection;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using ElleLin;
using Xunit;

namespace Calrebex.Tests
{
    /// <summary>
    /// Every serial and TCP authorizer, reached by name through AuthCollection, checks its input
    /// before it opens a connection, and answers with the code and the CodeDescription text.
    /// </summary>
    [Collection("cloud")]
    public class AuthorizerInputCheckTests
    {
        /// <summary>
        /// Only the request varies between cases. m_tokenInfo always holds a TokenInfo result, so
        /// it is never null in these runs.
        /// </summary>
        static AuthInfoModel Info(CloudAuthReqModel req) =>
            new AuthInfoModel { cloudAuthReq = req, m_tokenInfo = new GetTokenInfoRspParas { result = new TokenInfo() } };

        /// <summary>
        /// A request that has just a software version passes the request and version checks. With
        /// it, an empty target is the only thing left to refuse.
        /// </summary>
        static readonly CloudAuthReqModel FullReq = new CloudAuthReqModel { sftVersion = "1.0.0" };

        /// <summary>
        /// The number is always 9600. The message must equal CodeDescription's current text for the
        /// code, so this test breaks if that text changes.
        /// </summary>
        static void Refused(AuthCall call, string target, AuthInfoModel info, int code)
        {
            Assert.False(call(target, 9600, info, out AuthResultModel retMsg, out int amount));
            Assert.Equal(0, amount);
            Assert.Equal(code, retMsg.Code);
            Assert.Equal(CodeDescription.GetCurrentCodeDesc(code), retMsg.Message);
        }

        [Fact]
        public void SerialAuthorizersRefuseNoPortNoRequestNoVersion()
        {
            var c = new AuthCollection.AuthCollection();
            var calls = new AuthCall[]
            {
                c.BluetoothAuth, c.BluetoothTokenAuth, c.BluetoothAuth_Product, c.BluetoothTokenAuth_Product,
                c.WifiAuth, c.WifiTokenAuth, c.ThreadAuth, c.ThreadTokenAuth,
                c.PlcAuth, c.PlcTokenAuth, c.ZigbeeAuth, c.ZigbeeTokenAuth, c.LinuxAuth, c.LinuxTokenAuth,
                c.BlueSecondCheck, c.BlueTokenSecondCheck, c.WifiSecondCheck, c.WifiTokenSecondCheck,
                c.ThreadSecondCheck, c.ThreadTokenSecondCheck, c.PlcSecondCheck, c.PlcTokenSecondCheck,
                c.ZigbeeSecondCheck, c.ZigbeeTokenSecondCheck, c.LinuxSecondCheck, c.LinuxTokenSecondCheck,
            };
            foreach (var call in calls)
            {
                // "COM9" with a null request gives NocloudAuthReq, so any non-empty port name
                // passes the port check. Because of that, COM9 need not exist on the machine.
                Refused(call, "", Info(FullReq), CommonMsgCode.NoSerialPort);
                Refused(call, "COM9", Info(null), CommonMsgCode.NocloudAuthReq);
                Refused(call, "COM9", Info(new CloudAuthReqModel()), CommonMsgCode.NoSoftVersion);
            }
        }

        [Fact]
        public void TcpAuthorizersRefuseNoHostNoRequestNoVersion()
        {
            var c = new AuthCollection.AuthCollection();
            var calls = new AuthCall[]
            {
                c.LinuxAuth_TCP, c.LinuxTokenAuth_TCP, c.Linux4GAuth_TCP, c.Linux4GTokenAuth_TCP,
                c.LinuxSecondCheck_TCP, c.LinuxTokenSecondCheck_TCP, c.Linux4GSecondCheck_TCP, c.Linux4GTokenSecondCheck_TCP,
            };
            foreach (var call in calls)
            {
                // The same three cases are run with a host. The refusals come from the request and
                // version checks, so nothing has to listen on 127.0.0.1.
                Refused(call, "", Info(FullReq), CommonMsgCode.NoTcpHostOrPort);
                Refused(call, "127.0.0.1", Info(null), CommonMsgCode.NocloudAuthReq);
                Refused(call, "127.0.0.1", Info(new CloudAuthReqModel()), CommonMsgCode.NoSoftVersion);
            }
        }
    }
}
