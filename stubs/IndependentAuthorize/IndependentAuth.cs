// Stand-in for Calrebex.IndependentAuthorize.IndependentAuth, the maker's stand-alone authorization library that the demo
// calls (002/IndependentAuthExample.cs) and this repository lacks; only the members the demo calls. It hands its runs on
// to this project's AuthCollection: an order run (AuthInit_SerialPort + Auth) to WifiAuth, a token run
// (TokenAuthInit_SerialPort + TokenAuth) to WifiTokenAuth; the init looks the order or token up in the cloud
// (GetProductionInfoDetail: token info and amount). Errors, amounts, MAC, UUID and progress come from that run.
// The GPIO/RSSI settings are kept only: the library has no GPIO or RSSI test.
using System;
using System.Collections.Generic;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Conf;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Model;
using Calrebex.IndependentAuthorize.Event;
using Calrebex.IndependentAuthorize.MessageCodes;
using ElleLin;

namespace Calrebex.IndependentAuthorize
{
    public class IndependentAuth
    {
        /// <summary>授权进度（转自 AuthCollection.AuthProgressEvent）</summary>
        public event EventHandler<ProgressEventArgs> progressEvent;

        /// <summary>GetAndSetMulitMAC 确认过的多 MAC 令牌，之后的授权按多固件（多 MAC）模式进行</summary>
        private static readonly HashSet<string> multiMacTokens = new HashSet<string>();

        private bool resetBeforeStart = true;
        private bool gpioTest;
        private bool rssiTest;
        private string rssiSsid = string.Empty;
        private int rssiMin;
        private int rssiMax;
        private readonly Dictionary<string, int[]> gpioParameters = new Dictionary<string, int[]>();
        private readonly Dictionary<string, int[]> rssiParameters = new Dictionary<string, int[]>();

        private bool isOrder;
        private string orderCode = string.Empty;
        private string nodeCode = string.Empty;
        private string portName;
        private int baudRate;
        private GetTokenInfoRspParas tokenInfo;
        private int totalAmount;

        private int usedAmount;
        private string authMac = string.Empty;
        private string authUuid = string.Empty;
        private string errorCode = string.Empty;
        private string errorMsg = string.Empty;

        public void SetLanguage(LANGUAGE language)
        {
            AuthBaseInfo.CurrentLanguage = language == LANGUAGE.ENGLISH ? LanguageType.English : LanguageType.Chinese;
        }

        /// <summary>授权前是否硬件复位（AuthConfigModel.WifiConfig.useHardwareReset）</summary>
        public void EnableResetBeforeStart(bool enable)
        {
            resetBeforeStart = enable;
        }

        public void EnableGpioTest(bool enable)
        {
            gpioTest = enable;
        }

        public void EnableRssiTest(bool enable, string ssid, int ssidMin, int ssidMax)
        {
            rssiTest = enable;
            rssiSsid = ssid;
            rssiMin = ssidMin;
            rssiMax = ssidMax;
        }

        public void SetGpioParameters(string moduleType, int overtimeSeconds, int repeat)
        {
            gpioParameters[moduleType] = new[] { overtimeSeconds, repeat };
        }

        public void SetRssiParameters(string moduleType, int overtimeSeconds, int repeat)
        {
            rssiParameters[moduleType] = new[] { overtimeSeconds, repeat };
        }

        /// <summary>工单模式初始化：向云端查询工单的令牌信息与数量</summary>
        public bool AuthInit_SerialPort(string orderCode, string portName, int baudRate, string nodeCode)
        {
            this.orderCode = orderCode;
            this.nodeCode = nodeCode;
            return Init(true, "orderCode", orderCode, portName, baudRate);
        }

        /// <summary>Token 模式初始化：向云端查询令牌信息与数量</summary>
        public bool TokenAuthInit_SerialPort(string tokenId, string portName, int baudRate)
        {
            return Init(false, "tokenId", tokenId, portName, baudRate);
        }

        /// <summary>工单授权一个模组（WifiAuth）</summary>
        public bool Auth(string sn)
        {
            return Run(sn, true);
        }

        /// <summary>Token 授权一个模组（WifiTokenAuth）；getFirmwareFinger：是否读取并检查固件指纹</summary>
        public bool TokenAuth(string sn, bool getFirmwareFinger)
        {
            return Run(sn, getFirmwareFinger);
        }

        public void GetErrorCode(ref string code, ref string msg)
        {
            code = errorCode;
            msg = errorMsg;
        }

        /// <summary>total：令牌（工单）的授权总数；used：云端已校验通过的数量（来自最近一次授权）</summary>
        public void GetTokenAmount(out int total, out int used)
        {
            total = totalAmount;
            used = usedAmount;
        }

        public void GetAuthMac(out string mac)
        {
            mac = authMac;
        }

        public void GetAuthUuid(out string uuid)
        {
            uuid = authUuid;
        }

        /// <summary>
        /// 确认云端令牌存在且类型为 type，之后对该令牌的授权按多固件（多 MAC）模式进行。lang（zh/en）不影响结果。
        /// </summary>
        public static bool GetAndSetMulitMAC(string tokenId, string type, string lang)
        {
            var rsp = CalrebexCloudIf.GetTokenInfo(new GetTokenInfoReqParas { tokenId = tokenId }, "2.0");
            if (rsp == null || !rsp.success || rsp.result == null)
            {
                return false;
            }
            if (!string.Equals(rsp.result.type, type, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            lock (multiMacTokens)
            {
                multiMacTokens.Add(rsp.result.id);
            }
            return true;
        }

        private bool Init(bool order, string type, string value, string port, int baud)
        {
            isOrder = order;
            portName = port;
            baudRate = baud;
            tokenInfo = null;
            totalAmount = 0;
            var rsp = CalrebexCloudIf.CallRemoteInterface<ProductionInfoDetailReq, ProductionDetailRsp>(
                new ProductionInfoDetailReq { type = type, value = value }, "GetProductionInfoDetail", "1.0");
            if (rsp == null)
            {
                return Result("-1", AuthBaseInfo.CurrentLanguage == LanguageType.English ? "no reply from the cloud, check the network" : "云端无应答，请检查网络");
            }
            if (!rsp.success || rsp.result?.tokenInfo == null)
            {
                return Result(rsp.errorCode, rsp.errorMsg);
            }
            tokenInfo = new GetTokenInfoRspParas { success = true, result = rsp.result.tokenInfo };
            totalAmount = rsp.result.amount;
            return Result(string.Empty, string.Empty, true);
        }

        private bool Run(string sn, bool getFirmwareFinger)
        {
            usedAmount = 0;
            authMac = string.Empty;
            authUuid = string.Empty;
            if (tokenInfo == null)
            {
                return Result("-1", AuthBaseInfo.CurrentLanguage == LanguageType.English ? "not initialised" : "未初始化，请先调用 AuthInit_SerialPort/TokenAuthInit_SerialPort");
            }

            var authInfo = new AuthInfoModel
            {
                orderCode = orderCode,
                cloudAuthReq = new CloudAuthReqModel
                {
                    sn = sn,
                    tokenId = tokenInfo.result.id,
                    requestId = Guid.NewGuid().ToString("N"),
                    nodeCode = nodeCode,
                    sftVersion = CalrebexCloudIf.SftVersion
                },
                m_tokenInfo = tokenInfo
            };
            lock (multiMacTokens)
            {
                authInfo.isMultiFirmwareFlag = multiMacTokens.Contains(tokenInfo.result.id);
            }
            authInfo.authConfig.WifiConfig.useHardwareReset = resetBeforeStart;
            authInfo.authConfig.WifiConfig.getFirmwareFinger = getFirmwareFinger;

            var auth = new Calrebex.AuthCollection.AuthCollection();
            auth.AuthProgressEvent += (sender, e) =>
                progressEvent?.Invoke(this, new ProgressEventArgs { Progress = e.Progress, Code = e.Code, Message = e.Message });
            auth.AuthDataEvent += (sender, e) =>
            {
                authMac = e.AuthDataRsp?.Mac ?? string.Empty;
                authUuid = e.AuthDataRsp?.Uuid ?? string.Empty;
            };
            AuthResultModel result;
            bool ok = isOrder
                ? auth.WifiAuth(portName, baudRate, authInfo, out result, out usedAmount)
                : auth.WifiTokenAuth(portName, baudRate, authInfo, out result, out usedAmount);
            if (!ok)
            {
                int code = result?.Code ?? -1;
                return Result(code.ToString(), (result?.Message ?? CodeDescription.GetCurrentCodeDesc(code)) + " " + result?.MessageDetail);
            }
            return Result(string.Empty, string.Empty, true);
        }

        /// <summary>记下错误码与信息（成功时为空）供 GetErrorCode 读取</summary>
        private bool Result(string code, string msg, bool ok = false)
        {
            errorCode = code ?? string.Empty;
            errorMsg = (msg ?? string.Empty).Trim();
            return ok;
        }

        /// <summary>云端 GetProductionInfoDetail 的应答：工单或令牌的令牌信息与授权总数</summary>
        private class ProductionDetailRsp : BaseResponse
        {
            public ProductionDetail result { get; set; }
        }

        private class ProductionDetail
        {
            public TokenInfo tokenInfo { get; set; }
            public int amount { get; set; }
        }
    }
}

namespace Calrebex.IndependentAuthorize.Event
{
    public class ProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }

        public int Code { get; set; }

        public string Message { get; set; }
    }
}

namespace Calrebex.IndependentAuthorize.MessageCodes
{
    public enum LANGUAGE
    {
        CHINESE,
        ENGLISH
    }
}
