/*
 * Shared base for TCP authorizers. The default Auth and AuthSecondCheck return false with a null
 * result, so subclasses must override them. InputCheck validates the endpoint and request fields,
 * and HostPortConnect returns a communication server builder set up as a TCP client.
 */
using Calrebex.AuthCollection.Model;
using Calrebex.Model;
using Calrebex.Module;

namespace Calrebex.AuthCollection.Auth.TCP
{
    public class TcpAuthBase : AuthBase, IAuthBase, IAuth
    {
        /// <summary>
        /// Default for subclasses that do not override it: it fails with a null retMsg and no code.
        /// </summary>
        public virtual bool Auth(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = null;
            return false;
        }
        public virtual bool AuthSecondCheck(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = null;
            return false;
        }
        /// <summary>
        /// Checks run in order and the first failure decides Code. For example, port 70000 gives
        /// NoTcpHostOrPort even when authInfo is null. Ports 0 through 65535 pass, and a blank
        /// sftVersion fails last.
        /// </summary>
        protected bool InputCheck(string hostName, int port, AuthInfoModel authInfo, out int Code)
        {
            Code = -1;
            if (string.IsNullOrEmpty(hostName) || port < 0 || port > 65535)
            {
                Code = Calrebex.AuthCollection.Code.CommonMsgCode.NoTcpHostOrPort;
                return false;
            }
            if (authInfo == null)
            {
                Code = Calrebex.AuthCollection.Code.CommonMsgCode.NoAuthInfoModel;
                return false;
            }
            if (authInfo.cloudAuthReq == null)
            {
                Code = Calrebex.AuthCollection.Code.CommonMsgCode.NocloudAuthReq;
                return false;
            }
            if (string.IsNullOrEmpty(authInfo.cloudAuthReq.sftVersion))
            {
                Code = Calrebex.AuthCollection.Code.CommonMsgCode.NoSoftVersion;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A non-empty localHostName also binds the local side, with LocalPort 0; otherwise only
        /// the remote host and port are set.
        /// </summary>
        protected CommunicationServerBuilder HostPortConnect(string hostName, int port, string localHostName = "")
        {
            CommunicationServerBuilder serverBuilder = new CommunicationServerBuilder();
            TCPClientParas paras = new TCPClientParas();
            if (!string.IsNullOrEmpty(localHostName))
            {
                paras = new TCPClientParas
                {
                    HostName = hostName,
                    Port = port,
                    IsSpecifiedLocal = true,
                    LocalHostName = localHostName,
                    LocalPort = 0
                };

            }
            else
            {
                paras = new TCPClientParas
                {
                    HostName = hostName,
                    Port = port
                };
            }

            return serverBuilder.UseTCPClient(paras);
        }

    }
}
