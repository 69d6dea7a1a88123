/*
 * Demonstrates the standalone independent-authorization library. Run checks the shared cloud
 * login, then binds multiple MACs for the configured token if it is usable. It then runs two
 * separate sessions over the same serial port, one order-based and one token-based. Each session
 * wraps a new IndependentAuth set to Chinese, configured through ApplyKingBirdStyleOptions with
 * module type "wifi", and logging progress until disposed. In each mode the auth call runs only
 * after its init succeeds. A failure at either step prints the library's last error, and success
 * prints the token counts, MAC and UUID.
 */
using System;
using Calrebex.IndependentAuthorize;
using Calrebex.IndependentAuthorize.Event;
using Calrebex.IndependentAuthorize.MessageCodes;
using ElleLin;

namespace Calrebex.AuthCollection.Demo
{
    /// <summary>
    /// IndependentAuth（独立授权库）授权场景封装。
    /// 此处演示：登录 → GetAndSetMulitMAC → 工单/Token 授权及完成后摘要。
    /// 复位、GPIO、RSSI 等选项的设置见 <see cref="ApplyKingBirdStyleOptions"/>。
    /// </summary>
    internal static class IndependentAuthExample
    {
        /// <summary>
        /// Passed only to the order-mode init. Token mode takes no node code.
        /// </summary>
        private const string DemoNodeCode = "firstTest";
        private const string DemoSerialPort = "COM5";
        private const int DemoBaudRate = 9600;

        public static void Run()
        {
            Console.WriteLine();
            Console.WriteLine("========== IndependentAuth（独立授权库）示例 ==========");

            // Reuses AuthCollectionExample's cached login, so a login already done by another demo
            // is not repeated.
            if (!AuthCollectionExample.TryLogin())
            {
                Console.WriteLine("[IndependentAuth] 跳过：云端登录未成功，请先配置 AuthCollectionExample 中的账号。");
                return;
            }

            // Runs before either session and uses its own error handling, so a failure here does
            // not stop the serial-port steps.
            DemonstrateGetAndSetMultiMacIfTokenConfigured();

            // The using block makes Dispose remove the progress handler even if an exception
            // leaves the block.
            using (IndependentAuthSession wifiSession = IndependentAuthSession.CreateForConsoleDemo())
            {
                wifiSession.AttachProgressLogger();

                Console.WriteLine("--- 工单模式：AuthInit_SerialPort → Auth（需有效工单号、SN、串口设备）---");
                // Order mode needs init with order code, port, baud and node code. Auth is only
                // attempted when init returns true.
                bool wifiInit = wifiSession.Instance.AuthInit_SerialPort(
                    "DEMO_ORDER",
                    DemoSerialPort,
                    DemoBaudRate,
                    DemoNodeCode);
                if (!wifiInit)
                {
                    wifiSession.PrintLastError("工单 AuthInit_SerialPort");
                }
                else
                if (!wifiSession.Instance.Auth("DEMO_SN"))
                {
                    wifiSession.PrintLastError("工单 Auth");
                }
                else
                {
                    wifiSession.PrintSuccessSummary("工单");
                }
            }

            // A fresh instance and subscription are used, so nothing carries over from the order
            // session.
            using (IndependentAuthSession tokenSession = IndependentAuthSession.CreateForConsoleDemo())
            {
                tokenSession.AttachProgressLogger();

                Console.WriteLine("--- Token 模式：TokenAuthInit_SerialPort → TokenAuth（需有效 Token、串口设备）---");
                // Token init takes the shared token id, port and baud. TokenAuth then takes the SN
                // and a flag set to true.
                bool tokenInit = tokenSession.Instance.TokenAuthInit_SerialPort(
                    AuthCollectionExample._tokenID,
                    DemoSerialPort,
                    DemoBaudRate);
                if (!tokenInit)
                {
                    tokenSession.PrintLastError("TokenAuthInit_SerialPort");
                }
                else
                if (!tokenSession.Instance.TokenAuth("DEMO_SN", true))
                {
                    tokenSession.PrintLastError("TokenAuth");
                }
                else
                {
                    tokenSession.PrintSuccessSummary("Token");
                }
            }

            Console.WriteLine("========== IndependentAuth 示例结束 ==========");
        }

        private static void DemonstrateGetAndSetMultiMacIfTokenConfigured()
        {
            // Skips when the token is blank or contains "your_" in any letter case. This is the
            // same rule as ShortLinkExample.IsPlaceholder, written out here.
            if (string.IsNullOrWhiteSpace(AuthCollectionExample._tokenID) ||
                AuthCollectionExample._tokenID.IndexOf("your_", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Console.WriteLine("[IndependentAuth] 跳过 GetAndSetMulitMAC：请在 AuthCollectionExample._tokenId 配置真实 TokenId。");
                return;
            }

            try
            {
                var tokenInfo = CalrebexCloudIf.GetTokenInfo(
                    new GetTokenInfoReqParas { tokenId = AuthCollectionExample._tokenID },
                    "2.0");
                // A null response, a null result or an empty id all skip the call. The id from the
                // cloud response, not the configured string, is what gets passed on.
                if (tokenInfo?.result == null || string.IsNullOrEmpty(tokenInfo.result.id))
                {
                    Console.WriteLine("[IndependentAuth] GetTokenInfo 无有效结果，跳过 GetAndSetMulitMAC。");
                    return;
                }

                // The type is lower-cased with the invariant culture, and a null type becomes an
                // empty string.
                string type = tokenInfo.result.type != null
                    ? tokenInfo.result.type.ToLowerInvariant()
                    : string.Empty;
                bool ok = IndependentAuth.GetAndSetMulitMAC(tokenInfo.result.id, type, "zh");
                Console.WriteLine($"[IndependentAuth] GetAndSetMulitMAC(tokenId, type={type}, lang=zh) => {ok}");
            }
            catch (Exception ex)
            {
                // Any exception is caught and only its message is printed, so Run goes on to the
                // sessions.
                Console.WriteLine("[IndependentAuth] GetAndSetMulitMAC 异常（可忽略于无 UI 环境）: " + ex.Message);
            }
        }

        /// <summary>
        /// 设置复位、GPIO、RSSI 测试选项：
        ///   EnableResetBeforeStart(enableResetBeforeStart)
        ///   EnableGpioTest(enableGpioTest)；<c>SetGpioParameters</c> 仅在 enableGpioTest 且 moduleType 非空时调用
        ///   EnableRssiTest(enableRssiTest, ssid, ssidMin, ssidMax)；<c>SetRssiParameters</c> 仅在 enableRssiTest 且 moduleType 非空时调用
        /// </summary>
        public static void ApplyKingBirdStyleOptions(
            IndependentAuth independent,
            string moduleType,
            bool enableResetBeforeStart = true,
            bool enableGpioTest = false,
            int gpioOvertimeSeconds = 3,
            int gpioRepeat = 1,
            bool enableRssiTest = false,
            string ssid = "",
            int ssidMin = 0,
            int ssidMax = 0,
            int rssiOvertimeSeconds = 10,
            int rssiRepeat = 1)
        {
            // A null instance is ignored and nothing is configured.
            if (independent == null) return;

            // All three Enable calls always run, so disabled options are sent as explicitly off. A
            // null ssid is sent as empty.
            independent.EnableResetBeforeStart(enableResetBeforeStart);
            independent.EnableGpioTest(enableGpioTest);
            independent.EnableRssiTest(enableRssiTest, ssid ?? string.Empty, ssidMin, ssidMax);

            // Parameter setters run only when their test is enabled and moduleType is non-empty.
            // With the defaults used by CreateForConsoleDemo (reset true, GPIO and RSSI false),
            // neither setter runs.
            if (enableGpioTest && !string.IsNullOrEmpty(moduleType))
            {
                independent.SetGpioParameters(moduleType, gpioOvertimeSeconds, gpioRepeat);
            }

            if (enableRssiTest && !string.IsNullOrEmpty(moduleType))
            {
                independent.SetRssiParameters(moduleType, rssiOvertimeSeconds, rssiRepeat);
            }
        }

        /// <summary>订阅进度事件。</summary>
        public static void SubscribeProgress(IndependentAuth independent)
        {
            if (independent == null) return;
            // A named static handler is used so UnsubscribeProgress can remove the exact delegate.
            // Subscribing twice prints each progress event twice.
            independent.progressEvent += Independent_ProgressEvent;
        }

        public static void UnsubscribeProgress(IndependentAuth independent)
        {
            if (independent == null) return;
            independent.progressEvent -= Independent_ProgressEvent;
        }

        private static void Independent_ProgressEvent(object sender, ProgressEventArgs e)
        {
            Console.WriteLine($"[IndependentAuth progress] {e.Progress}% code={e.Code} {e.Message}");
        }

        /// <summary>
        /// 单次 IndependentAuth 操作包装，便于 Using/Dispose 退订事件。
        /// </summary>
        private sealed class IndependentAuthSession : IDisposable
        {
            /// <summary>
            /// Each session owns one instance. The constructor rejects null, and instances are only
            /// created through CreateForConsoleDemo.
            /// </summary>
            private readonly IndependentAuth _independent;

            private IndependentAuthSession(IndependentAuth independent)
            {
                _independent = independent ?? throw new ArgumentNullException(nameof(independent));
            }

            public IndependentAuth Instance
            {
                get { return _independent; }
            }

            public static IndependentAuthSession CreateForConsoleDemo()
            {
                var independent = new IndependentAuth();
                // The language is set before the options are applied, and before any init call
                // made through Instance.
                independent.SetLanguage(LANGUAGE.CHINESE);
                ApplyKingBirdStyleOptions(independent, "wifi");
                return new IndependentAuthSession(independent);
            }

            public void AttachProgressLogger()
            {
                IndependentAuthExample.SubscribeProgress(_independent);
            }

            public void PrintLastError(string step)
            {
                // GetErrorCode fills both strings by reference. They start empty so the print
                // works even if nothing is written.
                string code = "";
                string msg = "";
                _independent.GetErrorCode(ref code, ref msg);
                Console.WriteLine($"[IndependentAuth] {step} 失败: {code}:{msg}");
            }

            public void PrintSuccessSummary(string modeLabel)
            {
                // Token totals, MAC and UUID are read through out parameters after a successful
                // auth.
                _independent.GetTokenAmount(out int total, out int used);
                _independent.GetAuthMac(out string mac);
                _independent.GetAuthUuid(out string uuid);
                Console.WriteLine($"[IndependentAuth] {modeLabel} 成功: total={total} used={used} mac={mac} uuid={uuid}");
            }

            public void Dispose()
            {
                // Dispose only removes the progress handler. It does nothing else with the
                // instance.
                IndependentAuthExample.UnsubscribeProgress(_independent);
            }
        }
    }
}
