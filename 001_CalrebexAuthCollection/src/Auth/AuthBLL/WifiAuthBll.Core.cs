/*
 * Drives a Wi-Fi module through its provisioning steps over one shared WiFiComServer. The steps
 * are entering test mode, checking the firmware version against the token, reading the lot ID, RF
 * flag, MAC/muid and sign hash, initialising the encryption chip, registering with the cloud and
 * writing the MAC. Every device step clears the connection's receive buffer before sending, so a
 * late reply to an earlier command is not taken as this one's answer. Failures return false
 * through FunctionHelper.ReturnMessage, which fills retMsg. They tell "no reply" (FirmwareRetNull)
 * apart from "reply with Ret false" (FirmwareRetFail). Register needs the GetMacAndMuidRsp
 * produced by GetMacAndMuid.
 */
using System;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class WifiAuthBll
    {
        /// <summary>
        /// Every method sends its commands through this one server's connection, so calls on the
        /// same instance share its receive buffer.
        /// </summary>
        public WifiAuthBll(WiFiComServer _WifiComServer)
        {
            this.WifiComServer = _WifiComServer;
        }

        /// <summary>
        /// 切换到测试模式
        /// </summary>
        /// <returns></returns>
        public bool SwitchTestMode(ref EnterTestModeRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval, out AuthResultModel retMsg)
        {
            try
            {
                // Assigned first so that a successful return still leaves retMsg null; the catch
                // path overwrites it.
                retMsg = null;
                // The buffer is cleared once, not between attempts, so a reply arriving late from
                // one attempt can satisfy the next.
                WifiComServer.ConnectEntity.ClearBuffer();
                for (int i = 0; i < sendRetryTimes; i++)
                {
                    // Each attempt sends once and then polls receiveRetryTimes times at
                    // receiveRetryInterval. For example, 3 sends × 20 polls × 50 ms waits at most
                    // about 3 s plus the 10 ms pauses.
                    if (WifiComServer.SwitchTestMode(out rsp, 1, receiveRetryTimes, receiveRetryInterval)) return true;
                    System.Threading.Thread.Sleep(10);
                }
                // Reached only when no attempt got a reply; rsp then holds whatever the last
                // attempt produced.
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
            catch (Exception e)
            {
                // Any exception from the connection ends the retries and is reported with its text
                // as the detail.
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, e.Message);
            }
        }

        /// <summary>
        /// 获取固件指纹
        /// </summary>
        /// <returns></returns>
        public bool FirmwareFingerprint(GetTokenInfoRspParas tokenInfo, ref GetMasterFirmwareFingerRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            // Three sends of 2 polls 1500 ms apart. Only a missing reply is retried; any reply
            // decides the result at once.
            for (int i = 0; i < 3; i++)
            {
                if (WifiComServer.GetMasterFirmwareFinger(out rsp, 1, 2, 1500))
                {
                    if (rsp.Ret)
                    {
                        if (string.IsNullOrEmpty(rsp.MasterFirmwareName))
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirewareNameNull));
                        }
                        else if (string.IsNullOrEmpty(rsp.MasterFirmwareVer))
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirewareVerNull));
                        }
                        else if (rsp.MasterFirmwareVer != tokenInfo?.result?.firmwareVersion)
                        {
                            // The detail puts the token's version and the version read from the
                            // firmware on separate lines so both can be compared.
                            string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmwareNameMismatch) + "\n" + "Token:" + tokenInfo?.result?.firmwareVersion + "\n" + "FirmwareRead:" + rsp?.MasterFirmwareVer;
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, msg);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
                System.Threading.Thread.Sleep(50);
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// 读取Lot Id
        /// </summary>
        /// <param name="lotid"></param>
        /// <param name="retMsg"></param>
        /// <param name="timeout">超时时间，单位毫秒</param>
        /// <returns></returns>
        public bool GetLOTid(ref string lotid, out AuthResultModel retMsg, int timeout = 3000)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            // The millisecond timeout becomes a poll count at 50 ms each. The default 3000 gives
            // 60 polls, 120 gives 2, and anything under 50 gives 0.
            if (WifiComServer.GetLOTid(out var rsp, 1, timeout / 50, 50))
            {
                if (rsp.Ret)
                {
                    if (string.IsNullOrEmpty(rsp.Lotid))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadLotIdFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadLotIdEmpty));
                    }
                    // lotid is only written on success; on failure the caller's value is left as
                    // it was.
                    lotid = rsp.Lotid;
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadLotIdFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadLotIdFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }

        /// <summary>
        /// 加密芯片初始化
        /// </summary>
        /// <returns></returns>
        public bool SetEncryptChip(ref EncryptChipInitRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            // One send with up to 50 polls 60 ms apart, roughly 3 s.
            if (WifiComServer.EncryptChipInit(out rsp, 1, 50, 60))
            {
                // Success here depends only on a non-empty selChipID; rsp.Ret is not consulted,
                // and a null rsp counts as empty.
                if (string.IsNullOrEmpty(rsp?.selChipID))
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.EncryptChipInitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetValueNull));
                }
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.EncryptChipInitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }

        /// <summary>
        /// 读取RF标志位
        /// </summary>
        /// <returns></returns>
        public bool GetCheckRF(out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            BaseRsp RFStatus;
            // Only the Ret flag of the reply matters; nothing else from it is returned.
            if (WifiComServer.GetCheckRf(out RFStatus, 1, 50, 60))
            {
                if (RFStatus.Ret)
                {
                    return true;
                }
                else
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadRFFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            else return FunctionHelper.ReturnMessage(AuthMsgCode.ReadRFFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// 读取MAC和muid
        /// </summary>
        /// <returns></returns>
        public bool GetMacAndMuid(ref GetMacAndMuidRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            // Up to 4 sends of 40 × 50 ms polls with no pause between them. A reply with Ret false
            // stops the loop immediately.
            for (int i = 0; i < 4; i++)
            {
                if (this.WifiComServer.GetMacAndMuid(out rsp, 1, 40, 50))
                {
                    if (rsp.Ret == true)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacMuidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacMuidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// 订单注册
        /// </summary>
        /// <returns></returns>
        public bool Register(AuthInfoModel authInfo, GetMacAndMuidRsp macAndUuid, string modelChipType, ref CloudAuthRspModel rspParas, out AuthResultModel retMsg)
        {
            // The cloud request copies every field from cloudAuthReq, then takes the MAC, and for
            // some chips the muid, from what the device reported.
            var dataInfo = authInfo.cloudAuthReq;
            retMsg = null;
            AuthReq authReq = new AuthReq
            {
                tokenId = dataInfo.tokenId,
                sn = dataInfo.sn,
                sftVersion = dataInfo.sftVersion,
                requestId = dataInfo.requestId,
                stationCode = dataInfo.stationCode,
                muid = dataInfo.muid,
                chipId = dataInfo.chipId
            };
            authReq.mac = macAndUuid.Mac;
            // The match is case-insensitive by substring, so "ESP32-C3" matches. For other chip
            // types the muid from cloudAuthReq is kept.
            if (modelChipType.ToLower().Contains("esp32") || modelChipType.ToLower().Contains("esp8266") || modelChipType.ToLower().Contains("esp8285"))
                authReq.muid = macAndUuid.Muid;
            rspParas = CalrebexCloudIf.CallRemoteInterfaceV1<AuthReq, CloudAuthRspModel>(authReq, "s.pt.dev.production.auth", "2.0");
            // A null response is treated as no network answer, so the hint is to check the network
            // rather than a cloud error.
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rspParas.success)
            {
                //生产综测工具日志上报
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, rspParas.result.uuid);
                return true;
            }
            else
            {
                // The cloud's own errorMsg becomes the detail so the operator sees the server's
                // reason.
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, rspParas.errorMsg);
            }
        }

        /// <summary>
        /// 写入MAC
        /// </summary>
        /// <returns></returns>
        public bool SetMac(string mac, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            var req = new SetMasterMacReq() { Mac = mac };
            BaseRsp rsp;
            // One send with 40 polls 50 ms apart. The MAC string is passed through unchanged, so
            // any reformatting must happen in the caller.
            if (this.WifiComServer.SetMasterMac(req, out rsp, 1, 40, 50))
            {
                if (rsp.Ret == true)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }

        /// <summary>
        /// 读取扫地机签名Hash
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="retMsg"></param>
        /// <param name="timeout">超时时间，单位毫秒</param>
        /// <returns></returns>
        public bool GetSweeperSignHash(ref string hash, out AuthResultModel retMsg, int timeout = 3000)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            // Same timeout-to-polls conversion as GetLOTid: 3000 ms gives 60 polls of 50 ms.
            if (WifiComServer.ReadSweeperSignHash(out var rsp, 1, timeout / 50, 50))
            {
                if (rsp.Ret)
                {
                    // Unlike the lot ID, an empty or null Hash still counts as success; only Ret
                    // is checked.
                    hash = rsp.Hash;
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadSweeperSignHashFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadSweeperSignHashFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }
    }
}
