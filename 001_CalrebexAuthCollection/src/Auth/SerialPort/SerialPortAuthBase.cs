using System;
using System.Threading;
using Calrebex.AuthCollection.Model;
using Calrebex.Model;
using Calrebex.Module;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// Shared base for serial-port provisioning, the serial twin of TCP.TcpAuthBase. Auth and
    /// AuthSecondCheck default to failure with a null retMsg until overridden.
    /// </summary>
    public class SerialPortAuthBase : AuthBase, IAuthBase, IAuth
    {
        public virtual bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = null;
            return false;
        }
        public virtual bool AuthSecondCheck(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = null;
            return false;
        }
        /// <summary>
        /// Validates inputs before the port is opened: the port name, authInfo, its cloudAuthReq
        /// and the software version must be present. Code says which check failed.
        /// </summary>
        protected bool InputCheck(string port, AuthInfoModel authInfo, out int Code)
        {
            Code = -1;
            if (string.IsNullOrEmpty(port))
            {
                Code = Calrebex.AuthCollection.Code.CommonMsgCode.NoSerialPort;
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
        /// 串口连接: Build&lt;T&gt;() 实例化串口对象, Start() 打开串口
        /// </summary>
        protected CommunicationServerBuilder SerialPortConnect(string port, int baudRate)
        {
            CommunicationServerBuilder serverBuilder = new CommunicationServerBuilder();
            ComPortParas paras = new ComPortParas
            {
                PortName = port,
                BaudRate = baudRate
            };
            return serverBuilder.UseSerialPort(paras);
        }

        /// <summary>
        /// Shared by all instances, so reset pin sequences on different ports never interleave.
        /// </summary>
        static object resetLock = new object();
        /// <summary>
        /// 通用硬件复位: DTR拉低, RTS拉高保持100ms后释放。Exceptions are swallowed (a TCP
        /// connection has no port signals), so a failed reset only shows up later as a failure
        /// to enter test mode.
        /// </summary>
        protected void ResetModel<T>(T server) where T : class, ICommunicationServer, new()
        {
            try
            {
                lock (resetLock)
                {
                    server.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, false);
                    server.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, true);
                    Thread.Sleep(100);
                    server.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, false);
                    Thread.Sleep(100);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
