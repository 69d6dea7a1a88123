/*
 * Runs the demos for the authorization library. TryLogin does a cloud login and caches the result.
 * SubscribeAllEvents writes all four library events to the console. The demo methods authorize a
 * module over a serial port (Bluetooth, WiFi token) or over TCP (Linux token). Run stops unless
 * TryLogin succeeds, then subscribes the events before the WiFi-token and Bluetooth demos, so
 * their progress and logs are printed. The credential and token fields are public static and are
 * read by the short-link, independent-auth and upgrade demos, so editing them here changes every
 * demo.
 */
using System;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Model;
using ElleLin;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Event;

namespace Calrebex.AuthCollection.Demo
{
    /// <summary>
    /// 授权库（Calrebex.AuthCollection / AuthCollection）所有公开接口调用示例。
    /// 与主流程一致；串口、入参请按产线修改。
    /// 配网短链云端 API 见 <see cref="ShortLinkExample"/>。
    /// </summary>
	internal static class AuthCollectionExample
	{
        public static string _userName = "your_userName"; // userName
        public static string _password = "your_password"; // password
        public static string _tokenID = "your_tokenID"; // tokenID
        /// <summary>
        /// Set to true only after a successful login. Once true, TryLogin never calls the cloud
        /// again in this process. A failed login leaves it false, so the next call retries.
        /// </summary>
        private static bool _demoLoginSucceeded;
        /// <summary>供 ShortLinkExample 与授权示例复用的云端登录（账号写死在 AuthCollectionExample 中）。</summary>
        public static bool TryLogin()
        {
                if (_demoLoginSucceeded)
                {
                return true;
                }
                else
                {
                // A null response and a response with success false are both treated as a failed
                // login.
                var loginRsp = CalrebexCloudIf.UserLogin(
                    new UserLoginReqParas { username = _userName, password = _password },
                    "1.0");
                _demoLoginSucceeded = loginRsp != null && loginRsp.success;
                return _demoLoginSucceeded;                
            }
        }
        /// <summary>订阅授权相关全部公开事件（进度 / 日志 / 用户提示 / 鉴权数据）。</summary>
        public static void SubscribeAllEvents(AuthCollection auth)
        {
            // Each call adds new anonymous handlers and keeps no reference to them, so they cannot
            // be removed. Calling this twice on the same instance prints every event twice.
            auth.AuthProgressEvent += delegate(object sender, ProgressEventArgs e)
            {
                Console.WriteLine(string.Format("[AuthProgressEvent] 进度={0}% code={1} {2}", e.Progress, e.Code, e.Message));
            };
            auth.AuthLogEvent += delegate(object sender, LogEventArgs e)
            {
                // If LogData or its Data is null, the length printed is 0. Only the byte count is
                // written, never the log bytes.
                int len = e.LogData != null && e.LogData.Data != null ? e.LogData.Data.Length : 0;
                Console.WriteLine(string.Format("[AuthLogEvent] 日志数据长度={0} 字节（内容略）", len));
            };
            auth.AuthMessageEvent += delegate(object sender, MessageEventArgs e)
            {
                Console.WriteLine("[AuthMessageEvent] " + (e.Message ?? string.Empty));
            };
            auth.AuthDataEvent += delegate(object sender, AuthDataEventArgs e)
            {
                // AuthDataRsp may be null. A null Mac or Uuid prints as an empty string.
                if (e.AuthDataRsp != null)
                {
                    Console.WriteLine("[AuthDataEvent] Mac=" + (e.AuthDataRsp.Mac ?? string.Empty) + " Uuid=" + (e.AuthDataRsp.Uuid ?? string.Empty));
                }
                else
                {
                    Console.WriteLine("[AuthDataEvent] AuthDataRsp=null");
                }
            };
        }

        #region 演示一：授权 WifiAuthToken/BluetoothAuth（空串口，需改串口）
        /// <summary>
        /// BluetoothAuth：空串口 + 占位工单；接模组后在此改串口与 OrderCode。
        /// </summary>
        public static void DemonstrateBluetoothAuth(AuthCollection auth)
        {
            Console.WriteLine("--- BluetoothAuth：空串口 + 占位工单（接模组后修改串口与入参）---");

            // Order mode: an order code plus a cloud request with request id, SN and software
            // version. No token is set here.
            AuthInfoModel auth1 = new AuthInfoModel
            {
                orderCode = "DEMO_ORDER",
                cloudAuthReq = new CloudAuthReqModel
                {
                    requestId = "demo-req",
                    sn = "demo-sn",
                    sftVersion = "1.0.0"
                }
            };
            Calrebex.AuthCollection.Model.AuthResultModel authResult;
            int mustAmount;
            // An empty port name and 9600 baud are passed. The call returns ok plus the result
            // model and amount through out parameters.
            bool ok = auth.BluetoothAuth(string.Empty, 9600, auth1, out authResult, out mustAmount);
            // Turns the numeric result code into Chinese text for the console line.
            string detail = CodeDescription.GetCodeDesc(authResult.Code, LanguageType.Chinese);
            Console.WriteLine(string.Format("[BluetoothAuth 返回] ok={0} amount={1} code={2} {3}",
                ok, mustAmount, authResult.Code, detail));
        }
#endregion 演示一

        #region 演示二：授权 WifiTokenAuth（空串口，需改串口）
        /// <summary>
        /// WifiAuthToken：串口 + Token；接模组后在此改串口与入参。
        /// </summary>
        public static void DemonstrateWifiAuthToken(AuthCollection auth)
        {
            Console.WriteLine("--- WifiAuthToken：空串口 + 占位工单（接模组后修改串口与入参）---");

            // 取 Token 信息
            GetTokenInfoReqParas reqParas = new GetTokenInfoReqParas { tokenId = _tokenID };
            // Token info is fetched with interface version "2.0". The response goes into
            // m_tokenInfo, and the same token id goes into the cloud request.
            GetTokenInfoRspParas rsp = CalrebexCloudIf.GetTokenInfo(reqParas, "2.0");
            // authConfig is optional. Here it only turns off reading the firmware fingerprint for
            // the WiFi module.
            AuthInfoModel authModel = new AuthInfoModel
            {
                cloudAuthReq = new CloudAuthReqModel { sftVersion = "1.0.0" ,
                    tokenId = _tokenID
                },               
                m_tokenInfo = rsp,
                authConfig = new AuthConfigModel //非必选项
                {
                    WifiConfig = new WifiConfig()
                    {
                        getFirmwareFinger = false
                    }
                }
            };

            // Fixed port COM5 at 9600 baud. The result model is declared inline and not read
            // afterwards.
            bool ok = auth.WifiTokenAuth(@"COM5", 9600, authModel, out AuthResultModel authResult, out var mustAmount);
            Console.WriteLine(string.Format("[BluetoothAuth 返回] ok={0} amount={1}", ok, mustAmount));
        }
        /// <summary>
        /// LinuxAuthToken：TCP + Token；接模组后在此改地址、端口与入参。
        /// </summary>
        public static void DemonstrateLinuxAuthToken(AuthCollection auth)
        {
            Console.WriteLine("--- LinuxAuthToken：空串口 + 占位工单（接模组后修改串口与入参）---");

            // 取 Token 信息
            GetTokenInfoReqParas reqParas = new GetTokenInfoReqParas { tokenId = _tokenID };
            GetTokenInfoRspParas rsp = CalrebexCloudIf.GetTokenInfo(reqParas, "2.0");
            // Built the same way as the WiFi-token model: token id, fetched token info and
            // firmware fingerprint turned off.
            AuthInfoModel authModel = new AuthInfoModel
            {
                cloudAuthReq = new CloudAuthReqModel
                {
                    sftVersion = "1.0.0",
                    tokenId = _tokenID,                    
                },
                m_tokenInfo = rsp,
                authConfig = new AuthConfigModel //非必选项
                {
                    WifiConfig = new WifiConfig()
                    {
                        getFirmwareFinger = false
                    }
                }
            };
            string LinIp = "192.168.111.123";
            int LinPort = 8090;
           // Uses a host and TCP port instead of a serial port. Otherwise it takes the same model
           // and out parameters as WifiTokenAuth.
           bool ok = auth.LinuxTokenAuth_TCP(LinIp, LinPort, authModel, out AuthResultModel authResult, out var mustAmount);
            Console.WriteLine(string.Format("[LinuxAuthToken 返回] ok={0} amount={1}", ok, mustAmount));
        }
        #endregion 演示二
        /// <summary>运行授权库示例（需先 <see cref="TryLogin"/> 成功）。</summary>
        public static void Run(AuthCollection auth)
        {
            // Returns without any message when login fails, so nothing below runs.
            if (!TryLogin())
            {
                return;
            }
            Console.WriteLine();
            Console.WriteLine("========== AuthCollection（授权库）示例 ==========");


            // Subscribing before the demos is needed for their progress, log and data events to
            // reach the console.
            SubscribeAllEvents(auth);

            // 演示一：授权 WifiTokenAuth（空串口）
            DemonstrateWifiAuthToken(auth);
            // 演示二：授权 BluetoothAuth（空串口，需改串口）
            DemonstrateBluetoothAuth(auth);


            Console.WriteLine("========== AuthCollection 示例结束 ==========");
            Console.WriteLine("配网短链单独调用云端 API 见 ShortLinkExample.Run()（Program 中已调用）。");
        }
    }
}
