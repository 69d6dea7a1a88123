/*
 * Authorizes a Zigbee module over a serial port, and runs a later second check on the same module.
 * Auth validates its input, connects through SerialPortConnect and keeps the built ZigbeeComServer
 * in m_server. It then enters test mode, or reuses a cached response, and drives ZigbeeAuthBll
 * through these steps: MAC read, optional config file, PID, cloud registration, secret key,
 * country code, a second test-mode entry, firmware key, key read-back and cloud validation,
 * sending progress percentages along the way. isOrderAuth, set by subclass constructors, chooses
 * between the order and token cloud calls. AuthSecondCheck repeats the connection and test-mode
 * steps, then only reads the MAC, PID and key and asks the cloud to verify them. Both methods stop
 * m_server and write the collected logData in their finally blocks.
 */
using System;
using System.Linq;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Model;
using ElleLin;
namespace Calrebex.AuthCollection.Auth.SerialPort
{
    using Calrebex.Module;
    using Calrebex.Module.ProtocolServer.ZigbeeCom;

    /// <summary>
    /// Zigbee授权(SerialPort)
    /// </summary>
    public class ZigbeeAuthBase : SerialPortAuthBase
    {
        /// <summary>
        /// Reassigned by every Auth or AuthSecondCheck call after connecting, and stopped in that
        /// call's finally block; it stays null until a call reaches the build step.
        /// </summary>
        public ZigbeeComServer m_server
        {
            get;
            set;
        }
        /// <summary>
        /// 是否为按量授权
        /// </summary>
        public bool isOrderAuth
        {
            // Set by subclass constructors. True selects CloudAuthCheck, Register, CloudCheck and
            // CloudSecondCheck. False selects the token calls and, in Auth, an extra country-code
            // and PID read-back after test mode is entered again.
            get;
            set;
        }

        /// <summary>
        /// Zigbee授权
        /// </summary>
        /// <param name="port">串口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="authInfo">授权参数对象</param>
        /// <param name="retMsg">返回结果信息对象</param>
        /// <param name="successAmount">剩余次数</param>
        /// <returns></returns>
        public override bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // retMsg stays null until a step or ReturnMessage sets it; the finally block reports
            // only a non-null result whose code is not AuthOK.
            retMsg = null;
            successAmount = 0;
            int rtn = CommonMsgCode.AuthStart;
            try
            {
                #region 参数输入
                // InputCheck puts its failure code in rtn, and ReturnMessage turns that code into
                // retMsg before any port is opened.
                if (!InputCheck(port, authInfo, out rtn))
                {
                    return ReturnMessage(rtn, out retMsg,false);
                }

                //云端授权校验
                if (isOrderAuth)
                {
                    // On the order path only, the cloud pre-check runs before the serial
                    // connection is made, so a rejected request never touches the module.
                    if (!CloudAuthCheck(authInfo, out rtn))
                    {
                        return ReturnMessage(rtn, out retMsg, false);
                    }
                }
                #endregion

                #region 创建客户端、建立连接
                CommunicationServerBuilder builder = base.SerialPortConnect(port, baudRate);
                m_server = builder.Build<ZigbeeComServer>();

                m_server.Start();
                // The handler is attached after Start; from then on it forwards each server log
                // event to progress and appends it to logData, which the finally block writes.
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };
                #endregion

                #region 进入Test Mode
                // Every module command below goes through this wrapper around m_server.
                ZigbeeAuthBll ZigbeeAuthBll = new ZigbeeAuthBll(m_server);
                EnterTestModeRsp rspSwitch = new EnterTestModeRsp();

                // When the caller passes ExternInfo, its first item is taken as the
                // EnterTestModeRsp from an earlier test-mode entry and no switch command is sent;
                // an item of another type throws on the cast and ends in the catch block.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    //首次进入TestMode
                    rspSwitch = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    // The module is reset, then asked to enter test mode on authInfo.channel with
                    // the retry counts and interval from EnterTestConfig. The response fills
                    // rspSwitch, whose IsWritePid, IsWriteAuthKey, IsSupportCountryCodeV2 and
                    // IsWriteSN flags gate the later steps.
                    ResetModel(m_server);

                    EnterTestModeReq req = new EnterTestModeReq();
                    req.ChannelNumber = authInfo.channel;
                    if (!ZigbeeAuthBll.SwitchTestMode(req, ref rspSwitch, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);
                }
                #endregion

                //获取固件指纹码
                if (authInfo.authConfig.ZigbeeConfig.getFirmwareFinger)
                {
                    // Runs only when getFirmwareFinger is configured; the fingerprint response is
                    // not used by any later step.
                    GetFirmwareFingerRsp getFirmwareFingerRsp = new GetFirmwareFingerRsp();
                    if (!ZigbeeAuthBll.FirmwareFingerprint(authInfo.m_tokenInfo, ref getFirmwareFingerRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.FingerprintOK, 10);
                }

                #region 获取Mac地址
                //获取Mac
                MACRsp macRsp = new MACRsp();
                // The MAC read here is used later for registration, the firmware key, cloud
                // validation and the stacked-board record.
                if (!ZigbeeAuthBll.GetMac(ref macRsp, out retMsg))
                {
                    return false;
                }
                // Only for the phy6225 chip, compared in lower case, is an empty MAC or
                // "ffffffffffffffff" rejected; other chips go on with whatever MAC was returned.
                if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower() == "phy6225" && (string.IsNullOrEmpty(macRsp?.MAC) || macRsp.MAC.Equals("ffffffffffffffff")))
                {
                    return ReturnMessage(AuthMsgCode.Phy6225GetMacFail, out retMsg, false);
                }
                SendAuthProgress(AuthMsgCode.GetMacOK, 15);
                #endregion

                #region 若配了产测脚本，下发产测配置文件
                // Runs only when instructionsV2 has an entry with code "firmware_config". The file
                // is downloaded, transferred to the module, then checked on the module under the
                // same file name.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "firmware_config"))
                {
                    string configFileName;
                    if (!DownLoadConfigFile(authInfo,out configFileName, out retMsg))
                    {
                        return false;
                    }
                    //Oem文件下发
                    if (!ZigbeeAuthBll.ParametricFileTransfer(configFileName, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 18);
                    //Oem文件核对
                    if (!ZigbeeAuthBll.CheckParametricFile(configFileName, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadConfFileOK, 20);
                }
                #endregion
                            
                #region Pid高低位写入且核对
                // Declared outside the PID block because the token path compares against
                // PidReq.PID later. That comparison needs the same conditions as the write
                // (non-empty productId and IsWritePid), so PID is always set before it is read.
                PIDReq PidReq = new PIDReq();
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.productId))
                {
                    if (rspSwitch.IsWritePid)
                    {
                        //标板制作
                        if (authInfo.standardPlateMaking)
                        {
                            // Standard plate making is refused only when the module expects a PID
                            // write.
                            return ReturnMessage(AuthMsgCode.NotSupportStandardplatemaking, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.NotSupportStandardplatemaking));
                        }

                        PidReq.PID = authInfo.m_tokenInfo.result.productId;
                        if (!ZigbeeAuthBll.SetPid(PidReq, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WritePidOK, 22);

                        // The PID is read back and compared as an exact string; a mismatch returns
                        // ReadPidFail with the ReadPidFail_CheckFail description.
                        PIDRsp r = new PIDRsp();
                        if (!ZigbeeAuthBll.GetPid(ref r, out retMsg))
                        {
                            return false;
                        }
                        if (PidReq.PID != r.PID)
                        {
                           return ReturnMessage(AuthMsgCode.ReadPidFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadPidFail_CheckFail));
                        }                        
                        SendAuthProgress(AuthMsgCode.ReadPidOK, 23);
                    }
                        
                }
                #endregion

                #region 向Cloud请求授权
                CloudAuthRspModel r_CloudAuthRspModel = new CloudAuthRspModel();
                // Both calls send the MAC and fill r_CloudAuthRspModel, whose accessKey and uuid
                // feed the key write below.
                if (isOrderAuth)
                {
                    if (!ZigbeeAuthBll.Register(authInfo, macRsp, ref r_CloudAuthRspModel, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!ZigbeeAuthBll.TokenRegister(authInfo, macRsp, ref r_CloudAuthRspModel, out retMsg))
                    {
                        return false;
                    }
                }
                SendAuthProgress(AuthMsgCode.RegisterOK, 25);

                // A cloud reply that carries a non-empty structMac list stops authorization with
                // NotSupportStructMac.
                if (r_CloudAuthRspModel?.result?.structMac != null && r_CloudAuthRspModel?.result?.structMac?.Count > 0)
                {
                    return ReturnMessage(CommonMsgCode.NotSupportStructMac, out retMsg, false);
                }
                #endregion

                #region 写入SecretKey
                //请求auzKey加密
                logEncrypt = true;
                // logEncrypt is set for the key write and cleared right after it; if a step
                // returns early in between, the finally block clears it.
                AuzkeyReq setAuzkeyReq = new AuzkeyReq();
                if (rspSwitch.IsWriteAuthKey)
                {
                    // The cloud-issued accessKey and uuid are written only when the module reports
                    // IsWriteAuthKey.
                    setAuzkeyReq.AuzKey = r_CloudAuthRspModel.result.accessKey;
                    setAuzkeyReq.Uuid = r_CloudAuthRspModel.result.uuid;

                    if (!ZigbeeAuthBll.SetAuzkey(setAuzkeyReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteAuzkeyOK, 25);
                }
                //禁用auzKey加密
                logEncrypt = false;
                #endregion

                #region 写入国家码
                string countryCode = authInfo.m_tokenInfo.result.countryCode;
                // SetCountryCodeV2 fills clientID, and both later GetCountryCode reads pass it
                // back.
                string clientID = string.Empty;
                if (!string.IsNullOrEmpty(countryCode))
                {
                    // A country code is required to go through v2; a module without
                    // IsSupportCountryCodeV2 fails with WriteCountryCodeFail and the
                    // NoSupportChannelWrite description.
                    if (!rspSwitch.IsSupportCountryCodeV2)
                    {
                        return ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg,false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.NoSupportChannelWrite));
                    }

                    //写入国家码v2（过渡版）
                    if (!ZigbeeAuthBll.SetCountryCodeV2(authInfo.m_tokenInfo, ref clientID, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 35);

                    if (!ZigbeeAuthBll.GetCountryCode(clientID, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 38);
                }
                #endregion

                #region 进入Test Mode
                // The module is reset and enters test mode again; rspSwitch is overwritten, so
                // every flag checked from here on comes from this fresh response and not from a
                // cached ExternInfo item.
                ResetModel(m_server);

                EnterTestModeReq reqSwitch = new EnterTestModeReq();
                reqSwitch.ChannelNumber = authInfo.channel;
                if (!ZigbeeAuthBll.SwitchTestMode(reqSwitch, ref rspSwitch, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 45);
                #endregion

                #region 读国家码
                // Token path only: after the reset, the country code (when v2 is still reported)
                // and the PID are read again. Progress 55 is sent even when v2 support has
                // disappeared and no read happens.
                if (!isOrderAuth)
                {
                    if (!string.IsNullOrEmpty(countryCode))
                    {
                        if (rspSwitch.IsSupportCountryCodeV2)
                        {
                            //读取国家码(v2)
                            if (!ZigbeeAuthBll.GetCountryCode(clientID, out retMsg))
                            {
                                return false;
                            }
                        }
                        SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 55);
                    }

                    #region 核对Pid
                    if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.productId))
                    {
                        if (rspSwitch.IsWritePid)
                        {
                            PIDRsp r = new PIDRsp();
                            if (!ZigbeeAuthBll.GetPid(ref r, out retMsg))
                            {
                                return false;
                            }
                            // PidReq.PID holds the productId written earlier, so this confirms the
                            // PID survived the reset.
                            if (PidReq.PID != r.PID)
                            {
                                return ReturnMessage(AuthMsgCode.ReadPidFail, out retMsg,false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadPidFail_CheckFail));
                            }
                            SendAuthProgress(AuthMsgCode.ReadPidOK, 60);
                        }
                        
                    }
                    #endregion
                }
                #endregion

                #region 写入固件密钥
                // Runs only when IsWriteSN is set: a firmware key is fetched for the token id and
                // MAC, then written to the module.
                if (rspSwitch.IsWriteSN)
                {
                    string firmwareKey = string.Empty;
                    if (!ZigbeeAuthBll.GetFirmwareKey(ref firmwareKey, authInfo.m_tokenInfo.result.id, macRsp.MAC, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetFirmwareKeyOK, 65);
                    
                    WriteFirmwareKeyReq writeFirmwareKeyReq = new WriteFirmwareKeyReq();
                    writeFirmwareKeyReq.Key = firmwareKey;
                    if (!ZigbeeAuthBll.SetFirmwareKey(writeFirmwareKeyReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteFirmwareKeyOK, 70);
                }
                #endregion
                
                #region 读SecretKey
                //请求auzKey加密
                logEncrypt = true;
                if (rspSwitch.IsWriteAuthKey)
                {
                    AuzkeyRsp getAuzkeyRsp = new AuzkeyRsp();
                    if (!ZigbeeAuthBll.GetAuzkey(ref getAuzkeyRsp, out retMsg))
                    {
                        return false;
                    }

                    // accessKey is replaced by the key the module returns, so cloud validation
                    // uses the stored value; uuid is compared only when the module sets
                    // Check_uuid.
                    r_CloudAuthRspModel.result.accessKey = getAuzkeyRsp.AuzKey;
                    if (getAuzkeyRsp.Check_uuid && getAuzkeyRsp.Uuid != r_CloudAuthRspModel.result.uuid)
                    {
                        return ReturnMessage(AuthMsgCode.ReadAuzkeyFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.UuidCheckFail));
                    }
                    SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 80);
                }
                //禁用auzKey加密
                logEncrypt = false;
                #endregion
                
                #region 云端核对授权
                if (isOrderAuth)
                {
                    //授权
                    AuthValidateRsp generateAuth;
                    // The order path reads successAmount from AuthValidateRsp and the token path
                    // from TokenAuthValidateRsp; either failure returns false with the Bll's
                    // retMsg.
                    if (!ZigbeeAuthBll.CloudCheck(macRsp, r_CloudAuthRspModel.result.accessKey, authInfo.cloudAuthReq, out generateAuth, out retMsg))
                    {
                        return false;
                    }

                    successAmount = generateAuth.result.successAmount;
                }
                else
                {
                    //auth2
                    TokenAuthValidateRsp generateAuth;
                    if (!ZigbeeAuthBll.TokenCloudCheck(macRsp, r_CloudAuthRspModel.result.accessKey, authInfo.cloudAuthReq, out generateAuth, out retMsg))
                    {
                        return false;
                    }
                    successAmount = generateAuth.result.successAmount;
                }
                #endregion

                #region 叠板信息保存
                // Stacked-board info is saved only when LaminatedBoardsEnable is set: the order
                // path also records cloudAuthReq.sn, while the token path stores only runId and
                // MAC.
                if (authInfo.LaminatedBoardsEnable)
                {
                    if (isOrderAuth)
                    {
                        FunctionHelper.SaveStackedBoardInfo(authInfo.runId.ToString(), authInfo.cloudAuthReq.sn, macRsp.MAC);
                    }
                    else
                    {
                        FunctionHelper.SaveStackedBoardInfo_Token(authInfo.runId.ToString(), macRsp.MAC);
                    }
                }
                #endregion

                SendAuthProgress(CommonMsgCode.AuthOK, 100);
                // rtn is set for consistency only; Auth's finally block decides on retMsg, not on
                // rtn.
                rtn = CommonMsgCode.AuthOK;
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including a failed cast or a null field, becomes code -1 with the
                // exception message after the prefix.
                return ReturnMessage(-1, out retMsg, false, "授权异常：" + e.Message);
            }
            finally
            {
                // Runs on every exit: it reports a failure description, stops the server if one
                // was built, clears logEncrypt and writes logData, whether the call succeeded or
                // failed.
                if (retMsg != null && retMsg.Code != CommonMsgCode.AuthOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                m_server?.Stop();
                //关闭加密
                logEncrypt = false;
                AuthLogHelper.Write(logData);
            }
        }

        /// <summary>
        /// 二次校验（重启后同一授权码不可再次授权）
        /// </summary>
        /// <param name="port">串口号</param>
        /// <param name="authInfo">授权信息</param>
        /// <param name="retMsg">返回消息体</param>
        /// <param name="successAmount">剩余授权次数</param>
        public override bool AuthSecondCheck(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = new AuthResultModel { Code = -1 };
            string moduleModelChip = authInfo.m_tokenInfo.result.moduleModelChip;
            // rtn becomes SecondCheckOK only on the success path, and the finally block skips
            // writing the log file exactly in that case.
            int rtn = CommonMsgCode.StartSecondCheck;//授权码
            try
            {
                #region 参数输入
                if (!InputCheck(port, authInfo, out rtn))
                {
                    return ReturnMessage(rtn, out retMsg,false);
                }

                //云端授权校验
                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out rtn))
                    {
                        return ReturnMessage(rtn, out retMsg,false);
                    }
                }
                #endregion
                
                #region 创建客户端、建立连接
                CommunicationServerBuilder builder = base.SerialPortConnect(port, baudRate);
                m_server = builder.Build<ZigbeeComServer>();

                m_server.Start();

                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };
                #endregion

                #region 进入Test Mode
                ZigbeeAuthBll ZigbeeAuthBll = new ZigbeeAuthBll(m_server);
                EnterTestModeRsp rspSwitch = new EnterTestModeRsp();

                // The cached test-mode response is reused here the same way as in Auth.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    //首次进入TestMode
                    rspSwitch = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    ResetModel(m_server);

                    EnterTestModeReq req = new EnterTestModeReq();
                    req.ChannelNumber = authInfo.channel;
                    if (!ZigbeeAuthBll.SwitchTestMode(req, ref rspSwitch, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.sendRetryTimes,
                        authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryTimes,
                        authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);

                }
                #endregion

                #region 获取Mac
                MACRsp macRsp = new MACRsp();
                if (!ZigbeeAuthBll.GetMac(ref macRsp, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.GetMacOK, 15);
                #endregion

                #region Pid高低位写入且核对
                // Nothing is written in the second check. When IsWritePid is set, an empty
                // productId fails with PidIsEmpty, and the module's PID must match productId
                // exactly.
                if (rspSwitch.IsWritePid)
                {
                    if (string.IsNullOrEmpty(authInfo.m_tokenInfo.result.productId))
                    {
                        return ReturnMessage(AuthMsgCode.PidIsEmpty, out retMsg,false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PidIsEmpty));
                    }

                    //标板制作
                    if (authInfo.standardPlateMaking)
                    {
                        return ReturnMessage(AuthMsgCode.NotSupportStandardplatemaking, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.NotSupportStandardplatemaking));
                    }

                    PIDReq pidReq = new PIDReq
                    {
                        PID = authInfo.m_tokenInfo.result.productId
                    };
                    PIDRsp r = new PIDRsp();
                    if (!ZigbeeAuthBll.GetPid(ref r, out retMsg))
                    {
                        return false;
                    }
                    if (pidReq.PID != r.PID)
                    {
                        return ReturnMessage(AuthMsgCode.ReadPidFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadPidFail_CheckFail));
                    }
                    SendAuthProgress(AuthMsgCode.ReadPidOK, 30);
                }
                #endregion

                #region 读SecretKey
                //请求auzKey加密
                logEncrypt = true;
                // Declared outside the if: when IsWriteAuthKey is false, its AuzKey keeps its
                // default value and is passed to the cloud check unchanged.
                AuzkeyRsp getAuzkeyRsp = new AuzkeyRsp();
                if (rspSwitch.IsWriteAuthKey)
                {
                    if (!ZigbeeAuthBll.GetAuzkey(ref getAuzkeyRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 50);
                }
                //禁用auzKey加密
                logEncrypt = false;
                #endregion

                #region 云端核对授权
                // Both branches get an AuthValidateRsp; only the order or token endpoint chosen by
                // isOrderAuth differs.
                if (isOrderAuth)
                {
                    //授权
                    AuthValidateRsp generateAuth;
                    if (!ZigbeeAuthBll.CloudSecondCheck(macRsp, getAuzkeyRsp.AuzKey, authInfo.cloudAuthReq, out generateAuth, out retMsg))
                    {
                        return false;
                    }

                    successAmount = generateAuth.result.successAmount;
                }
                else
                {
                    //auth2
                    AuthValidateRsp generateAuth;
                    if (!ZigbeeAuthBll.TokenCloudSecondCheck(macRsp, getAuzkeyRsp.AuzKey, authInfo.cloudAuthReq, out generateAuth, out retMsg))
                    {
                        return false;
                    }
                    successAmount = generateAuth.result.successAmount;
                }
                #endregion

                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);
                rtn = CommonMsgCode.SecondCheckOK;
                return true;

            }
            catch (Exception e)
            {
                return ReturnMessage(-1, out retMsg,false, "授权异常：" + e.Message);
            }
            finally
            {
                // Failures are reported and the server is stopped on every exit, but logEncrypt is
                // cleared and logData written only when the check did not succeed.
                if (retMsg != null && retMsg.Code != CommonMsgCode.SecondCheckOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                m_server?.Stop();

                //仅成功时不存日志文件
                if (rtn != CommonMsgCode.SecondCheckOK)
                {
                    logEncrypt = false;
                    AuthLogHelper.Write(logData);
                }                

            }
        }
    }
}
