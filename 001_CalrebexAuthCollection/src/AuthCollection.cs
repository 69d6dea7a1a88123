/*
 * Runs device authorization and a follow-up "second check" over a serial port or a TCP connection,
 * choosing an implementation class per device kind at run time. Each public method in
 * AuthCollection looks up a fully named class, builds a fresh instance with Activator, and passes
 * it to one of four private helpers: serial authorization, TCP authorization, serial second check
 * or TCP second check. Each helper first copies the collection's current event subscribers onto
 * the new instance, then calls Auth or AuthSecondCheck and passes the out result and success count
 * straight back. Exceptions raised inside a helper become a failed result instead of escaping.
 * Authorize offers a smaller pair of entry points with fixed classes, and it lets exceptions reach
 * the caller.
 */
using System;
using Calrebex.AuthCollection.Auth;
using Calrebex.AuthCollection.Auth.SerialPort;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Event;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Newtonsoft.Json;


namespace Calrebex.AuthCollection
{
    /// <summary>
    /// 授权...
    /// </summary>
    public class AuthCollection
    {
        #region Event

        /// <summary>
        /// 授权进度事件
        /// </summary>
        public event ProgressEventHandler AuthProgressEvent;

        /// <summary>
        /// 授权日志事件
        /// </summary>
        public event LogEventHandler AuthLogEvent;


        /// <summary>
        /// 授权消息事件
        /// </summary>
        public event MessageEventHandler AuthMessageEvent;

        /// <summary>
        /// 授权期间的数据交互事件
        /// </summary>
        public event AuthDataEventHandler AuthDataEvent;

        #endregion


        #region BluetoothAuth

        /// <summary>
        /// 蓝牙授权...
        /// </summary>
        public bool BluetoothAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // With throwOnError set to true, Type.GetType throws instead of returning null when
            // the name can't be resolved. Because the name has no assembly part, the lookup covers
            // only the calling assembly and the core library. This method has no try block, so a
            // failure here or in CreateInstance reaches the caller as an exception rather than as
            // a failed result.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.BluetoothAuth", true);
            // Activator.CreateInstance needs a public parameterless constructor on the resolved
            // type. A new instance is built on every call, so nothing carries over from one
            // authorization to the next.
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            // The helper binds the events, runs the authorization and turns any exception it
            // raises into a failed result.
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// 蓝牙Token授权/...
        /// </summary>
        public bool BluetoothTokenAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Out parameters must be assigned before the catch block can return. If lookup or
            // construction fails, successAmount therefore stays 0.
            retMsg = null;
            successAmount = 0;
            try
            {
                // Unlike BluetoothAuth, this variant catches failures in type lookup and
                // construction as well. A missing class then comes back as false with an AuthFail
                // result rather than as an exception.
                Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.BluetoothTokenAuth", true);
                IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
                return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
            }
            catch (Exception ex)
            {
                // Only ex.Message is kept here, while the private helpers format the whole
                // exception, stack trace included.
                return FunctionHelper.ReturnMessage<AuthResultModel>(CommonMsgCode.AuthFail, out retMsg, ex.Message.ToString(), false);
            }
        }

        /// <summary>
        /// 成品蓝牙授权/...
        /// </summary>
        public bool BluetoothAuth_Product(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // The product class uses the same path as BluetoothAuth, and lookup or construction
            // errors still reach the caller.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.BluetoothAuth_Product", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// 成品蓝牙Token授权/...
        /// </summary>
        public bool BluetoothTokenAuth_Product(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            retMsg = null;
            successAmount = 0;
            try
            {
                // Like BluetoothTokenAuth, this variant also wraps type resolution in the try, so
                // any failure becomes an AuthFail result.
                Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.BluetoothTokenAuth_Product", true);
                IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
                return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnMessage<AuthResultModel>(CommonMsgCode.AuthFail, out retMsg, ex.Message.ToString(), false);
            }
        }
        #endregion

        #region WifiAuth

        /// <summary>
        /// Wifi授权/...
        /// </summary>
        public bool WifiAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // The Wifi, Thread, Plc, Zigbee and Linux serial methods below all follow the
            // BluetoothAuth pattern: they differ only in the class name and have no try block of
            // their own.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.WifiAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// WifiToken授权/...
        /// </summary>
        public bool WifiTokenAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.WifiTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region ThreadAuth

        /// <summary>
        /// Thread授权/...
        /// </summary>
        public bool ThreadAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ThreadAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// ThreadToken授权/...
        /// </summary>
        public bool ThreadTokenAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Token variants resolve a separate class, but the call path and the parameters are
            // the same.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ThreadTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region PlcAuth
        /// <summary>
        /// Plc授权/...
        /// </summary>
        public bool PlcAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.PlcAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// PlcToken授权/...
        /// </summary>
        public bool PlcTokenAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.PlcTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region ZigbeeAuth
        /// <summary>
        /// Zigbee授权/...
        /// </summary>
        public bool ZigbeeAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ZigbeeAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// ZigbeeToken授权/...
        /// </summary>
        public bool ZigbeeTokenAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ZigbeeTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region LinuxAuth

        /// <summary>
        /// Linux授权/...
        /// </summary>
        public bool LinuxAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // This class lives in the SerialPort namespace. The TCP LinuxAuth used further down is
            // a different type with the same short name.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.LinuxAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// LinuxToken授权/...
        /// </summary>
        public bool LinuxTokenAuth(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.LinuxTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return AuthWithSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region 串口授权公共方法
        /// <summary>
        /// 串口授权抽象方法
        /// </summary>
        private bool AuthWithSerialPort(IAuthBase auth, string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            try
            {
                // Events are bound before Auth runs, so any progress, log, message or data
                // notification raised during the run reaches the collection's subscribers.
                BindingEvents(auth);
                // The implementation fills retMsg and successAmount itself, and its bool is
                // returned unchanged.
                return auth.Auth(portName, baudRate, authInfo, out retMsg, out successAmount);
            }
            catch (Exception ex)
            {
                // An out parameter isn't reliably set when Auth throws, so the count is reset to 0
                // here. The ReturnMessage call below assigns retMsg.
                successAmount = 0;
                // string.Format on the exception inserts its ToString output (type, message and
                // stack trace) into the message, not just the text of Message.
                return FunctionHelper.ReturnMessage<AuthResultModel>(CommonMsgCode.AuthFail, out retMsg, string.Format("授权失败，原因：{0}",ex), false);
            }
        }
        #endregion


        #region LinuxAuthe_TCP

        /// <summary>
        /// 连接TCP授权/...
        /// </summary>
        public bool LinuxAuth_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // TCP variants resolve classes from the Auth.TCP namespace and cast them to that
            // namespace's IAuthBase. That interface takes a host name and port where the serial
            // one takes a port name and baud rate.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.LinuxAuth", true);
            // Like the serial methods, the TCP entry points have no try around lookup and
            // construction, so those errors reach the caller.
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcp = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return AuthWithTCP(auththcp, hostName, port, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// 连接TCPToken授权/...
        /// </summary>
        public bool LinuxTokenAuth_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.LinuxTokenAuth", true);
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcp = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return AuthWithTCP(auththcp, hostName, port, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region Linux4GAuth_TCP

        /// <summary>
        /// 连接4GTCP授权/...
        /// </summary>
        public bool Linux4GAuth_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Linux4G classes follow the same TCP path as LinuxAuth_TCP. Only the resolved type
            // differs.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.Linux4GAuth", true);
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcp = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return AuthWithTCP(auththcp, hostName, port, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// 连接4GTCPToken授权/...
        /// </summary>
        public bool Linux4GTokenAuth_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.Linux4GTokenAuth", true);
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcp = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return AuthWithTCP(auththcp, hostName, port, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region 授权公共方法
        /// <summary>
        /// 以太网TCP授权抽象方法
        /// </summary>
        private bool AuthWithTCP(Calrebex.AuthCollection.Auth.TCP.IAuthBase auth, string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            try
            {
                // Event binding goes through the same BindingEvents as the serial path, which
                // means the TCP interface also converts to IAuth.
                BindingEvents(auth);
                // Host and port are passed in place of port name and baud rate. The result and
                // count come straight from the implementation.
                return auth.Auth(hostName, port, authInfo, out retMsg, out successAmount);
            }
            catch (Exception ex)
            {
                // As in the serial helper, the count is forced to 0 and retMsg is built from
                // AuthFail with the full exception text.
                successAmount = 0;
                return FunctionHelper.ReturnMessage<AuthResultModel>(CommonMsgCode.AuthFail, out retMsg, string.Format("授权失败，原因：{0}", ex), false);
            }
        }
        #endregion


        #region 二次检
        #region SerialPortSecondCheck

        #region BluetoothSecondCheck

        /// <summary>
        /// 蓝牙二次检/...
        /// </summary>
        public bool BlueSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Second checks reuse the same implementation classes as authorization. Only the
            // helper differs, and it calls AuthSecondCheck instead of Auth.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.BluetoothAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region BluetoothTokenSecondCheck

        /// <summary>
        /// 蓝牙Token二次检/...
        /// </summary>
        public bool BlueTokenSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // The token second check resolves the same class that BluetoothTokenAuth uses. Unlike
            // that method, it has no outer try.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.BluetoothTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region WifiSecondCheck
        /// <summary>
        /// Wifi二次检/...
        /// </summary>
        public bool WifiSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // The Wifi, Thread, Plc, Zigbee and Linux second checks below each pair with the
            // authorization class of the same device kind.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.WifiAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region WifiTokenSecondCheck
        /// <summary>
        /// WifiToken二次检/...
        /// </summary>
        public bool WifiTokenSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.WifiTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region ThreadSecondCheck

        /// <summary>
        /// Thread二次检/...
        /// </summary>
        public bool ThreadSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ThreadAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region ThreadTokenSecondCheck

        /// <summary>
        /// ThreadToken二次检/...
        /// </summary>
        public bool ThreadTokenSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ThreadTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region PlcSecondCheck
        /// <summary>
        /// Plc二次检/...
        /// </summary>
        public bool PlcSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.PlcAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region PlcTokenSecondCheck
        /// <summary>
        /// PlcToken二次检/...
        /// </summary>
        public bool PlcTokenSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.PlcTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region ZigbeeSecondCheck

        /// <summary>
        /// Zigbee二次检/...
        /// </summary>
        public bool ZigbeeSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ZigbeeAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region ZigbeeTokenSecondCheck

        /// <summary>
        /// ZigbeeToken二次检/...
        /// </summary>
        public bool ZigbeeTokenSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.ZigbeeTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region LinuxSecondCheck

        /// <summary>
        /// Linux二次检/...
        /// </summary>
        public bool LinuxSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.LinuxAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region LinuxSecondCheck

        /// <summary>
        /// LinuxToken二次检/...
        /// </summary>
        public bool LinuxTokenSecondCheck(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // This resolves the serial LinuxTokenAuth, not the TCP class of the same name.
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.LinuxTokenAuth", true);
            IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;
            return SecondCheckSerialPort(auth, portName, baudRate, authInfo, out retMsg, out successAmount);
        }
        #endregion


        #region 串口授权二次检公共方法
        /// <summary>
        /// 串口授权二次检抽象方法
        /// </summary>
        private bool SecondCheckSerialPort(IAuthBase auth, string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            try
            {
                // Binding comes first here as well, so notifications raised during the second
                // check are forwarded.
                BindingEvents(auth);
                // AuthSecondCheck fills both out values, and its bool becomes the result.
                return auth.AuthSecondCheck(portName, baudRate, authInfo, out retMsg, out successAmount);
            }
            catch (Exception ex)
            {
                // The count is reset because the out value may be unset when AuthSecondCheck
                // throws.
                successAmount = 0;
                // Failures here use SecondCheckFail, not AuthFail. The formatted exception is
                // followed by the baud rate, the port name and the JSON form of authInfo, with no
                // separators. For example, 9600 and "COM3" produce "...9600COM3{...}", and a null
                // authInfo serializes as "null".
                return FunctionHelper.ReturnMessage<AuthResultModel>(CommonMsgCode.SecondCheckFail, out retMsg, string.Format("授权二次检失败，原因：{0}", ex) + baudRate.ToString() + portName + JsonConvert.SerializeObject(authInfo), false);
            }
        }
        #endregion

        #endregion

        #region Linux二次检TCP
        /// <summary>
        /// Runs the second check through the TCP LinuxAuth class. Lookup or construction errors
        /// reach the caller.
        /// </summary>
        public bool LinuxSecondCheck_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.LinuxAuth", true);
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcpsc = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return SeccondCheckWithTCP(auththcpsc, hostName, port, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// Uses the TCP LinuxTokenAuth class and goes through the same TCP second-check helper.
        /// </summary>
        public bool LinuxTokenSecondCheck_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.LinuxTokenAuth", true);
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcpsc = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return SeccondCheckWithTCP(auththcpsc, hostName, port, authInfo, out retMsg, out successAmount);
        }
        #endregion

        #region Linux4G二次检TCP
        /// <summary>
        /// Same as LinuxSecondCheck_TCP, but resolves Linux4GAuth.
        /// </summary>
        public bool Linux4GSecondCheck_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.Linux4GAuth", true);
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcpsc = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return SeccondCheckWithTCP(auththcpsc, hostName, port, authInfo, out retMsg, out successAmount);
        }

        /// <summary>
        /// Same pattern, with the Linux4G token class.
        /// </summary>
        public bool Linux4GTokenSecondCheck_TCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.Linux4GTokenAuth", true);
            Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcpsc = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
            return SeccondCheckWithTCP(auththcpsc, hostName, port, authInfo, out retMsg, out successAmount);
        }
        #endregion


        #region TCP二次检公共方法
        /// <summary>
        /// TCP二次检抽象方法
        /// </summary>
        private bool SeccondCheckWithTCP(Calrebex.AuthCollection.Auth.TCP.IAuthBase auth, string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            try
            {
                // Events are bound before the check, matching the other three helpers.
                BindingEvents(auth);
                // The TCP AuthSecondCheck receives host and port, and its result is passed back
                // unchanged.
                return auth.AuthSecondCheck(hostName, port, authInfo, out retMsg, out successAmount);
            }
            catch (Exception ex)
            {
                // Unlike the serial second-check helper, this one reports failure with AuthFail
                // and the authorization failure text, and it leaves authInfo out of the message.
                successAmount = 0;
                return FunctionHelper.ReturnMessage<AuthResultModel>(CommonMsgCode.AuthFail, out retMsg, string.Format("授权失败，原因：{0}", ex), false);
            }
        }
        #endregion

        #region 串口授权公共方法
        /// <summary>
        /// Takes IAuth, so both the serial and TCP implementation instances must convert to it. For
        /// each event that has subscribers, the collection's current delegate is removed and then
        /// added on the instance. Calling this twice on the same instance therefore leaves one
        /// copy, not two. The delegate is read at binding time, so subscribers added to the
        /// collection later don't reach an instance that is already running.
        /// </summary>
        protected void BindingEvents(IAuth auth)
        {
            // Events with no subscribers are skipped, and the instance's own subscriptions for
            // them are left untouched.
            if (AuthProgressEvent != null)
            {
                // Removing before adding keeps this step idempotent: with the add alone, a repeat
                // call would make each handler fire twice.
                auth.AuthProgressEvent -= AuthProgressEvent;
                auth.AuthProgressEvent += AuthProgressEvent;
            }
            if (AuthLogEvent != null)
            {
                auth.AuthLogEvent -= AuthLogEvent;
                auth.AuthLogEvent += AuthLogEvent;
            }
            if (AuthMessageEvent != null)
            {
                auth.AuthMessageEvent -= AuthMessageEvent;
                auth.AuthMessageEvent += AuthMessageEvent;
            }
            // The data event is forwarded only by AuthCollection. Authorize declares no such
            // event.
            if (AuthDataEvent != null)
            {
                auth.AuthDataEvent -= AuthDataEvent;
                auth.AuthDataEvent += AuthDataEvent;
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Gives a reduced entry point with fixed implementation classes: the Bluetooth serial class
    /// and the TCP LinuxAuth class. It forwards the progress, log and message events only, and it
    /// rethrows exceptions instead of wrapping them in a result.
    /// </summary>
    public class Authorize
    {
        #region Event
        /// <summary>
        /// 授权进度事件
        /// </summary>
        public event ProgressEventHandler AuthProgressEvent;

        /// <summary>
        /// 授权日志事件
        /// </summary>
        public event LogEventHandler AuthLogEvent;


        /// <summary>
        /// 授权消息事件
        /// </summary>
        public event MessageEventHandler AuthMessageEvent;
        #endregion

        #region 串口授权公共方法
        /// <summary>
        /// 串口授权抽象方法
        /// </summary>
        /// <param name="portName">串口名称</param>
        public bool AuthWithSerialPort(string portName, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Out values are set up front so the early return below leaves an empty result object
            // and a zero count, not null.
            retMsg = new AuthResultModel();
            successAmount = 0;
            bool result = false;

            try
            {
                // The serial path always uses the Bluetooth class, and the method has no parameter
                // to choose another device kind.
                Type type = Type.GetType("Calrebex.AuthCollection.Auth.SerialPort.BluetoothAuth", true);
                IAuthBase auth = Activator.CreateInstance(type) as IAuthBase;

                // The as cast yields null when the created type doesn't implement the interface.
                // The method then returns false without calling Auth.
                if (auth == null)
                {
                    return false;
                }
                // Binding happens only after the null check, so no handlers are attached to an
                // unusable instance.
                BindingEvents(auth);
                // On success, the implementation overwrites the preset retMsg and successAmount.
                result = auth.Auth(portName, baudRate, authInfo, out retMsg, out successAmount);
            }
            catch (Exception)
            {

                // A bare throw rethrows with the original stack trace intact, so callers get the
                // exception itself rather than a failed result as in AuthCollection.
                throw;
            }
            return result;
        }

        #endregion

        #region 连接TCP授权公共方法

        /// <summary>
        /// 连接TCP授权抽象方法
        /// </summary>
        /// <param name="hostName">连接网线 IP地址</param>
        /// <param name="port">连接端口</param>
        public bool AuthWithTCP(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Preset as in AuthWithSerialPort, so the null early return still leaves defined out
            // values.
            retMsg = new AuthResultModel();
            successAmount = 0;
            bool result = false;

            try
            {
                // The TCP path always uses the Linux class, whatever device is attached.
                Type type = Type.GetType("Calrebex.AuthCollection.Auth.TCP.LinuxAuth", true);
                Calrebex.AuthCollection.Auth.TCP.IAuthBase auththcp = Activator.CreateInstance(type) as Calrebex.AuthCollection.Auth.TCP.IAuthBase;
                // A null here means the resolved type doesn't implement the TCP interface, and the
                // method returns false with the preset values.
                if (auththcp == null)
                {
                    return false;
                }
                BindingEvents(auththcp);
                result = auththcp.Auth(hostName, port, authInfo, out retMsg, out successAmount);
            }
            catch (Exception)
            {

                // Exceptions from lookup, construction or the TCP authorization reach the caller
                // unchanged.
                throw;
            }
            return result;

        }
        #endregion



        #region 串口授权公共方法
        /// <summary>
        /// Works like AuthCollection.BindingEvents over the three events this class declares:
        /// remove, then add, and only when subscribers exist.
        /// </summary>
        protected void BindingEvents(IAuth auth)
        {
            if (AuthProgressEvent != null)
            {
                auth.AuthProgressEvent -= AuthProgressEvent;
                auth.AuthProgressEvent += AuthProgressEvent;
            }
            if (AuthLogEvent != null)
            {
                auth.AuthLogEvent -= AuthLogEvent;
                auth.AuthLogEvent += AuthLogEvent;
            }
            if (AuthMessageEvent != null)
            {
                auth.AuthMessageEvent -= AuthMessageEvent;
                auth.AuthMessageEvent += AuthMessageEvent;
            }
        }
        #endregion
    }

}
