/*
 * Authorizes a module over a serial port through two entry points. Auth writes cloud-issued
 * credentials and configuration into the module and then reads them back to verify them, while
 * AuthSecondCheck only re-reads and verifies. Both build a WiFiComServer into m_server, forward
 * its log events into logData, hand it to a procedures object and stop it in finally. The
 * isOrderAuth flag chooses order-based or token-based cloud calls at each registration, HomeKit
 * and verification step. HardReset picks a chip-specific reset from the module model name and
 * works on m_server, so it can only run after the server has been built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Calrebex.AuthCollection;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;
using Calrebex.AuthCollection.Code;
using Calrebex.Module;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// Per-call state lives in instance members (m_server, authData and the inherited logData and
    /// logEncrypt), so two calls on the same instance would overwrite each other's server and log;
    /// only resetLock is shared across instances.
    /// </summary>
    public class NbAuthBase : SerialPortAuthBase
    {
        /// <summary>
        /// Each Auth or AuthSecondCheck call sets this afresh, and HardReset and the reset helpers
        /// read it. After a call returns it still points at the last server, which has already been
        /// stopped.
        /// </summary>
        public WiFiComServer m_server { get; set; }
        /// <summary>
        /// Because this lock is static, the DTR/RTS reset sequences of every instance in the
        /// process run one at a time, even when several ports are being authorized in parallel.
        /// </summary>
        private static readonly object resetLock = new object();
        /// <summary>
        /// True selects the order path (CloudAuthCheck, Register, HomeKit by SN, CheckHomekit,
        /// CloudCheckWithChipId). False selects the token path (TokenRegister, HomeKit by UUID,
        /// CheckHomekitToken, TokenCloudCheck).
        /// </summary>
        public bool isOrderAuth { get; set; }

        /// <summary>
        /// Instruction codes this flow accepts. Auth passes this list, together with the token's
        /// instructionsV2 codes, to CheckInstructions and stops with DismatchInstruction when that
        /// check fails. The list is public and mutable, so a caller can change the accepted set.
        /// </summary>
        public List<string> NbInstructionV2 = new List<string> {
            "firmware_config",
            "country_code",
            "homekit",
            "ffs",
            "telecom_direct_connect",
            "non_inductive_dist_network",
            "matter",
            "pin_hotspot",
            "order_report_sn",
            "report_imei",
            "tyabimydvc"
        };
        /// <summary>
        /// Receives the MAC and UUID from cloud registration only at the end of a fully successful
        /// Auth and is then sent with SendAuthData. The same object is reused across calls.
        /// </summary>
        private AuthDataRsp authData = new AuthDataRsp();
        /// <summary>
        /// Runs the full write-then-verify sequence, with progress percentages rising from 2 to
        /// 100. Each step returns false as soon as it fails, leaving retMsg as that step set it.
        /// The JD-only branch leaves early through ReturnMessage; on every other path, reaching
        /// true needs every enabled step to pass.
        /// </summary>
        public override bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg,
            out int successAmount)
        {
            successAmount = 0;
            // Starts as a failure code (-1), so finally never sees a null or a success code unless
            // a later step sets one.
            retMsg = new AuthResultModel { Code = -1 };
            // This is read outside the try, so a missing token or result throws straight to the
            // caller and neither the catch nor the finally cleanup runs.
            var modelChip = authInfo.m_tokenInfo.result.moduleModelChip;
            int code = CommonMsgCode.AuthStart;
            string descripe;
            try
            {
                #region 输入条件检查

                SendAuthProgress(AuthMsgCode.AuthInputCheck, 2);
                if (!InputCheck(port, authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg);
                }

                // Only the order path checks cloud preconditions here; the token path goes
                // straight on.
                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code))
                    {
                        return ReturnMessage(code, out retMsg);
                    }
                }

                #endregion

                List<string> instructionsV2List = NbInstructionV2;
                // If instructionsV2 is null, the Select throws and the catch reports code -1 with
                // the exception message.
                if (
                    !CheckInstructions(instructionsV2List, authInfo.m_tokenInfo?.result?.instructionsV2.Select(t => t.code).ToList(), out descripe))
                {
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, descripe);
                }

                #region 其他检测（授权开始）

                // Each server log line is shown as progress and appended to logData, and finally
                // writes out whatever was collected, on failure as well.
                var builder = SerialPortConnect(port, baudRate);
                m_server = builder.Build<WiFiComServer>();
                m_server.Start();
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };
                // NbBll carries out every module command and cloud call below over m_server and is
                // created only after Start.
                NbBll taskProcedures = new NbBll(m_server);
                var getModeRsp = new EnterTestModeRsp();
                // An entry already in ExternInfo is taken as the test-mode response from an
                // earlier stage, and the reset plus SwitchTestMode are skipped. The first element
                // must be an EnterTestModeRsp, or the cast throws into the catch.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    getModeRsp = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    // Resets the module first, then tries to enter test mode with the configured
                    // send retries, receive retries and receive interval. The getModeRsp filled
                    // here is later used by SetConfig_2, KeyCheck and the cloud check.
                    HardReset(modelChip);
                    if (
                        !taskProcedures.SwitchTestMode(ref getModeRsp,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 8);
                }

                // Optional checks, each gated by its own flag and each able to stop the flow.
                if (authInfo.authConfig.WifiConfig.getFirmwareFinger)
                {
                    var objTemp = new GetMasterFirmwareFingerRsp();
                    if (
                        !taskProcedures.FirmwareFingerprint(authInfo.m_tokenInfo, ref objTemp,
                            out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.FingerprintOK, 9);
                }

                if (authInfo.isReadRFFlag)
                {
                    if (!taskProcedures.GetCheckRF(out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.ReadRFOK, 12);
                }
                
                //京东贴牌定制芯片，授权流程独立
                if (modelChip.Contains("RTL"))
                {
                    // Runs only for chip names containing uppercase RTL (Contains is
                    // case-sensitive here, unlike HardReset) and a token whose capability list
                    // includes 2. Find returns 0 when no element matches, so comparing with 2
                    // tests membership: [1, 3] gives 0 and skips this branch, while [3, 2] gives 2
                    // and enters it.
                    if (authInfo.m_tokenInfo.result.cloudCapabilityList != null &&
                        authInfo.m_tokenInfo.result.cloudCapabilityList.Any())
                    {
                        if (authInfo.m_tokenInfo.result.cloudCapabilityList.Find(p => p == 2) == 2)
                        {
                            // Looks up the printed record for this SN within the order, taking
                            // only the first page of at most 50 results.
                            var parasJD = new QueryMacSNReqParas()
                            {
                                orderCode = authInfo.orderCode,      
                                tokenId = authInfo.m_tokenInfo.result.id,
                                keyType = "sn",
                                key = authInfo.cloudAuthReq.sn,
                                printed = "Y",
                                offset = 0,
                                limit = 50,
                            };
                            var queryMacSnRsp = new QueryMacSNRspParas();
                            // JDRegister fetches the record, SetJDkey writes its key to the module
                            // and GetJDkey reads it back. They must run in this order for the
                            // comparison below to mean anything.
                            if (!taskProcedures.JDRegister(parasJD, ref queryMacSnRsp, out retMsg))
                            {
                                return false;
                            }
                            
                            SendAuthProgress(AuthMsgCode.GetKeyOK, 15);
                            if (!taskProcedures.SetJDkey(queryMacSnRsp, out retMsg))
                            {
                                return false;
                            }

                            SendAuthProgress(AuthMsgCode.WriteJDKeyOK, 20);
                            var jdKeyReadble = string.Empty;
                            if (!taskProcedures.GetJDkey(ref jdKeyReadble, out retMsg))
                            {
                                return false;
                            }

                            SendAuthProgress(AuthMsgCode.ReadJDKeyOK, 22);

                            // Only the first returned record is compared. An empty datas list
                            // throws into the catch, and a mismatch stops with JDKeyCompareFail.
                            if (jdKeyReadble != queryMacSnRsp.result.datas[0].jdSecretKey)
                            {
                                return ReturnMessage(AuthMsgCode.JDKeyCompareFail, out retMsg);
                            }

                            // 授权JD的模组 只能有一个能力，只做JDkey配置
                            if (authInfo.m_tokenInfo.result.cloudCapabilityList.Count == 1)
                            {
                                // 贴牌定制设备（客户提供模块固件），特殊处理
                                if (authInfo.m_tokenInfo.result.supportFirmwareConfig == true)
                                {
                                    // 转换的文件路径
                                    string fileLocalPath = "";
                                    // Reached only when the capability list holds exactly one
                                    // entry (which is 2) and the token supports firmware config.
                                    // The config file is fetched to a local path and then pushed
                                    // with DownloadOEM, ParametricFileTransfer and EndOrCheckFile,
                                    // in that order, and any failure stops the flow.
                                    if (!DownLoadConfigFile(authInfo, out fileLocalPath, out retMsg))
                                    {
                                        return false;
                                    }

                                    if (!taskProcedures.DownloadOEM(fileLocalPath, out retMsg))
                                    {
                                        return false;
                                    }

                                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 40);
                                    if (!taskProcedures.ParametricFileTransfer(fileLocalPath, out retMsg))
                                    {
                                        return false;
                                    }

                                    SendAuthProgress(AuthMsgCode.ParamFileTransferOK, 60);
                                    if (!taskProcedures.EndOrCheckFile(fileLocalPath, out retMsg))
                                    {
                                        return false;
                                    }

                                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 100);
                                }
                                // With a single capability the flow stops here with AuthOK,
                                // skipping registration and all readback checks. With more
                                // capabilities, execution falls through to the normal registration
                                // path with the JD key already written.
                                return ReturnMessage(CommonMsgCode.AuthOK, out retMsg);
                            }
                        }
                    }
                }
                
                // 设备授权云端注册
                var cloudData = new CloudAuthRspModel();
                // Registration fills cloudData. Its uuid feeds the token-path HomeKit lookup, the
                // token-path usage report and the final authData, and SetConfig_2 also receives
                // it.
                if (isOrderAuth)
                {
                    if (
                        !taskProcedures.Register(authInfo, new GetMacAndMuidRsp(), modelChip,
                            ref cloudData, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    // On the token path, a Matter token with no SN gets one from the cloud by
                    // token id. The SN is written into authInfo.cloudAuthReq.sn, so registration
                    // and every later SN-based step use it.
                    if (authInfo.m_tokenInfo.result.instructions.Contains("matter") && string.IsNullOrEmpty(authInfo.cloudAuthReq.sn))
                    {
                        if (!CalrebexCloudHelp.GetTokenSn(authInfo.m_tokenInfo.result.id, ref authInfo.cloudAuthReq.sn, out retMsg))
                        {
                            return false;
                        }
                    }
                    if (
                        !taskProcedures.TokenRegister(authInfo, new GetMacAndMuidRsp(), modelChip,
                            ref cloudData, out retMsg))
                    {
                        return false;
                    }
                }
                
                SendAuthProgress(AuthMsgCode.RegisterOK, 25);
                //移动HomeKit功能
                var homekitDataParas = new GetHomeKitDataRsp();
                // Declared outside the branch so the HomeKit readback after the restart can
                // compare against exactly what was written.
                SetHomekitAtokenReq homekitData = new SetHomekitAtokenReq();
                // Order auth fetches HomeKit data by SN and token auth by the UUID returned from
                // registration, which is why this step must follow registration.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "homekit"))
                {
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref homekitDataParas, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!CalrebexCloudHelp.GetHomekitByUuid(cloudData.result.uuid, ref homekitDataParas, out retMsg))
                        {
                            return false;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 38);
                    homekitData = new SetHomekitAtokenReq()
                    {
                        AccessoryName = homekitDataParas.result.accessoryName,
                        Manufacture = homekitDataParas.result.manufacture,
                        Model = homekitDataParas.result.model,
                        Sn = authInfo.cloudAuthReq.sn,
                        Auuid = homekitDataParas.result.auuid,
                        Atoken = homekitDataParas.result.atoken,
                        SetupCode = homekitDataParas.result.setupCode,
                        SetupId = homekitDataParas.result.setupId,
                        SetupSalt = homekitDataParas.result.setupSalt,
                        SetupVerify = homekitDataParas.result.setupVerify,
                        ProductData = homekitDataParas.result.productData
                    };
                    SendAuthProgress(AuthMsgCode.WritingHomeKit, 40);
                    if (!taskProcedures.HomekitDataWrite(homekitData, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.WriteHomeKitOK, 42);
                }
              
                
                // Holds the non-inductive network data fetched for this order and SN, and is kept
                // so GetInductive can verify the same data after the restart.
                var inductiveInfoParas = new GetNonInductiveInfoRsp();
                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    if (
                    !taskProcedures.GetInductiveInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref inductiveInfoParas, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.GetInductiveOK, 50);
                    if (!taskProcedures.SetInductive(inductiveInfoParas, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.WriteInductiveOK, 52);
                }

                // 动态获取IMEI和PSK配置
                string imeiGet = "";
                string pskGet = "";
                // True when the token type contains nb in any letter case. For example, NB-IoT
                // lowercases to nb-iot and gives true, while wifi gives false.
                bool isTelcomOther = authInfo.m_tokenInfo.result.type.ToLower().Contains("nb") ? true : false;
                // Fetches the IMEI and PSK for this order, token and SN. SetConfig_2 then writes
                // them together with the registration result and the test-mode response.
                if (!taskProcedures.GetImeiAndPsk(authInfo.orderCode, authInfo.m_tokenInfo.result.id, authInfo.cloudAuthReq.sn, isTelcomOther, out imeiGet, out pskGet, out retMsg))
                {
                    return false;
                }

                // 不同营运商的IMEI和PSK的配置
                if (!taskProcedures.SetConfig_2(authInfo.m_tokenInfo, cloudData, getModeRsp, imeiGet, pskGet, out retMsg))
                {
                    return false;
                }

                SendAuthProgress(AuthMsgCode.WriteNbConfigOK, 72);

                // The country code is written only when the token has one, and the same condition
                // gates its readback after the restart.
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    var countryCodeItem = new SetCountryCodeReq
                    {
                        Country = authInfo.m_tokenInfo.result.countryCode
                    };
                    if (!taskProcedures.SetCountryCode(countryCodeItem, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 80);
                }
                // Same download-and-push sequence as the JD branch, used for tokens that list
                // firmware_config.
                if (authInfo.m_tokenInfo.result.instructions.Contains("firmware_config"))
                {
                    var cpotPath = "";
                    if (!DownLoadConfigFile(authInfo, out cpotPath, out retMsg))
                    {
                        return false;
                    }

                    if (!taskProcedures.DownloadOEM(cpotPath, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 86);
                    if (!taskProcedures.ParametricFileTransfer(cpotPath, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.ParamFileTransferOK, 87);
                    if (!taskProcedures.EndOrCheckFile(cpotPath, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 88);
                }

                #endregion

                // After all writes the module is reset and put back into test mode, so the checks
                // below read values from a restarted module rather than from the session that
                // wrote them.
                HardReset(modelChip);
                // For chips whose name contains w801, the connection buffer is cleared after the
                // reset and before test mode is requested again.
                if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower().Contains("w801"))
                {
                    taskProcedures.WifiComServer.ConnectEntity.ClearBuffer();
                }

                #region 产测校验

                if (!taskProcedures.SwitchTestMode(ref getModeRsp,
                    authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes,
                    authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes,
                    authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    return false;
                }

                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 90);
                // logEncrypt is raised only around GetConfig. If GetConfig fails, the early return
                // leaves it set, and finally lowers it.
                logEncrypt = true;
                var getCfgRsp = new ConfigInfoReqAndRsp();
                // getCfgRsp feeds both KeyCheck and the final cloud check.
                if (!taskProcedures.GetConfig(ref getCfgRsp, authInfo.m_tokenInfo.result.productId, out retMsg))
                    return false;
                SendAuthProgress(AuthMsgCode.ReadConfigOK, 92);
                logEncrypt = false;

                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    if (
                        !taskProcedures.GetCountryCode(authInfo.m_tokenInfo.result.countryCode,
                            out retMsg))
                        return false;
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 93);
                }
                
                //非感应
                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    // Checks the module against the non-inductive data written before the restart.
                    if (!taskProcedures.GetInductive(inductiveInfoParas, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.ReadInductiveOK, 95);
                }
                
                //HomeKit
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    // ReadHomekit checks the module against the homekitData written earlier. The
                    // cloud is then told the data was used: by SN and auuid on the order path,
                    // with the registration UUID added on the token path.
                    if (!taskProcedures.ReadHomekit(homekitData, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 96);
                    
                    ReportHomekitDataUsedReq param = new ReportHomekitDataUsedReq()
                    {
                        sn = authInfo.cloudAuthReq.sn,
                        auuid = homekitDataParas.result.auuid
                    };
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.CheckHomekit(param, out retMsg ))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        param.uuid = cloudData.result.uuid;
                        if (!CalrebexCloudHelp.CheckHomekitToken(param, out retMsg))
                        {
                            return false;
                        }
                    }
                    
                    SendAuthProgress(AuthMsgCode.CheckHomeKitOK, 96);
                }

                // Local key check using the test-mode response, the production id and the config
                // just read. The empty GetMacAndMuidRsp and empty string are passed as they stand.
                if (!taskProcedures.KeyCheck(getModeRsp, authInfo.m_tokenInfo.result.productionId, getCfgRsp, new GetMacAndMuidRsp(),
                    out retMsg, ""))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.KeyCheckOK, 98);

                // Final cloud verification. Only these calls set successAmount, so it stays 0 on
                // every earlier exit.
                if (isOrderAuth)
                {
                    if (
                        !taskProcedures.CloudCheckWithChipId(getModeRsp, getCfgRsp, new GetMacAndMuidRsp(), authInfo, "", out successAmount,out retMsg))
                        return false;
                }
                else
                {
                    if (
                        !taskProcedures.TokenCloudCheck(getModeRsp, getCfgRsp, new GetMacAndMuidRsp(), authInfo, out successAmount,
                            out retMsg))
                        return false;
                }
                // Reached only when all steps have passed; the MAC and UUID come from the
                // registration result.
                authData.Mac = cloudData.result.mac;
                authData.Uuid = cloudData.result.uuid;
                SendAuthData(authData);
                SendAuthProgress(CommonMsgCode.AuthOK, 100);
                code = CommonMsgCode.AuthOK;
                return true;

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try becomes code -1 carrying the exception
                // message.
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // When retMsg holds any code other than AuthOK, that code's description and detail
                // are sent as a message. Whenever the try was entered, the server is stopped,
                // logEncrypt is lowered and the log is written, on success and failure alike.
                if (retMsg != null && retMsg.Code != CommonMsgCode.AuthOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }

                m_server?.Stop();
                logEncrypt = false;
                AuthLogHelper.Write(logData);
            }
        }

        /// <summary>
        /// Re-verifies a module without writing to it: it enters test mode, checks the country
        /// code, reads the config, runs KeyCheck and a cloud second check. It uses WifiAuthBll
        /// rather than NbBll and does no restart between entering test mode and the checks.
        /// </summary>
        public override bool AuthSecondCheck(string port, int baudRate, AuthInfoModel authInfo,
            out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = new AuthResultModel { Code = -1 };
            var modelChip = authInfo.m_tokenInfo.result.moduleModelChip;
            // code keeps its start value, or the InputCheck or CloudAuthCheck result, unless the
            // end is reached. Finally writes the log only when code is not SecondCheckOK, so a
            // passing second check writes no log.
            int code = CommonMsgCode.StartSecondCheck;
            try
            {
                #region 输入条件检查

                SendAuthProgress(AuthMsgCode.AuthInputCheck, 2);
                if (!InputCheck(port, authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg);
                }

                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code))
                    {
                        return ReturnMessage(code, out retMsg);
                    }
                }

                #endregion

                #region 其他检测（授权开始）

                var builder = SerialPortConnect(port, baudRate);
                m_server = builder.Build<WiFiComServer>();
                m_server.Start();
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };
                WifiAuthBll taskProcedures = new WifiAuthBll(m_server);
                var getModeRsp = new EnterTestModeRsp();
                // As in Auth, a test-mode response handed in through ExternInfo replaces the reset
                // and SwitchTestMode.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    // 蓝牙授权进入产测时返回的信息带过来
                    getModeRsp = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    HardReset(modelChip);
                    if (
                        !taskProcedures.SwitchTestMode(ref getModeRsp,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);
                }
                
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    if (
                        !taskProcedures.GetCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }

                #endregion
                #region 产测校验

                // Encryption is on only for GetConfig. A failed GetConfig leaves it set, and
                // finally lowers it because code is then not SecondCheckOK.
                logEncrypt = true;
                var getCfgRsp = new ConfigInfoReqAndRsp();
                if (!taskProcedures.GetConfig(ref getCfgRsp, authInfo.m_tokenInfo.result.productId, out retMsg))
                {
                    return false;
                }

                SendAuthProgress(AuthMsgCode.ReadConfigOK, 40);
                logEncrypt = false;
                
                if (!taskProcedures.KeyCheck(getModeRsp, authInfo.m_tokenInfo.result.productionId, getCfgRsp, new GetMacAndMuidRsp(),
                        out retMsg, ""))
                {
                    return false;
                }

                SendAuthProgress(AuthMsgCode.KeyCheckOK, 60);
               
                if (isOrderAuth)
                {
                    if (
                        !taskProcedures.CloudSecondCheckWithChipId(getModeRsp, getCfgRsp, new GetMacAndMuidRsp(),
                            authInfo, "", out successAmount,
                            out retMsg))
                        return false;
                }
                else
                {
                    if (
                        !taskProcedures.TokenCloudSecondCheck(getModeRsp, getCfgRsp, new GetMacAndMuidRsp(),
                            authInfo, out successAmount,
                            out retMsg))
                        return false;
                }
             
                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);
                code = CommonMsgCode.SecondCheckOK;
                return true;

                #endregion
            }
            catch (Exception ex)
            {
                // The catch writes the log itself. The error detail concatenates the message, baud
                // rate, port and the serialized authInfo with no separators between them.
                logData += "[" + port + ":" + AuthLogHelper.GetSystemTime() + "] 授权异常：" + ex.Message + "+ \r\n";
                AuthLogHelper.Write(logData);
                return ReturnMessage(-1, out retMsg, false,
                    ex.Message + baudRate + port + JsonConvert.SerializeObject(authInfo));
            }
            finally
            {
                // Mirrors Auth's finally but is keyed on SecondCheckOK; the server is stopped
                // whenever the try was entered.
                if (retMsg != null && retMsg.Code != CommonMsgCode.SecondCheckOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code),retMsg.MessageDetail);
                }

                m_server?.Stop();

                if (code != CommonMsgCode.SecondCheckOK)
                {
                    logEncrypt = false;
                    AuthLogHelper.Write(logData);
                }
            }
        }
        
        /// <summary>
        /// 硬件复位
        /// </summary>
        /// <param name="modelChip"></param>
        private void HardReset(string modelChip)
        {
            // Lowercases the model name and tests the patterns in order: ecr6600-ts2d, then bl608,
            // then rtl8711, rtl8710, rtl8196 or rtl8720, and otherwise the generic ResetModel. For
            // example, RTL8720DN becomes rtl8720dn and takes ResetRtlModel. Every branch acts on
            // m_server, so the server must be built first.
            if (modelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                ResetECR6600Model(m_server);
            }
            else if (modelChip.ToLower().Contains("bl608"))
            {
                ResetBL608(m_server);
            }
            else if (modelChip.ToLower().Contains("rtl8711") || modelChip.ToLower().Contains("rtl8710") ||
                     modelChip.ToLower().Contains("rtl8196") || modelChip.ToLower().Contains("rtl8720"))
            {// RTL8710模组复位
                ResetRtlModel();
            }
            else
            {
                ResetModel(m_server);
            }
        }

        /// <summary>
        /// 复位ECR6600
        /// </summary>
        private void ResetECR6600Model<T>(T obj) where T : class, ICommunicationServer, new()
        {
            // Drives DTR low, RTS high, DTR high, RTS low, then DTR low, with 100 ms between
            // changes, about 400 ms in all under resetLock. Any exception is swallowed, so a
            // failed reset shows up only when entering test mode later fails.
            try
            {
                lock (resetLock)
                {
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Dtr, false);
                    System.Threading.Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Rts, true);
                    System.Threading.Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Dtr, true);
                    System.Threading.Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Rts, false);
                    System.Threading.Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Dtr, false);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
                
        /// <summary>
        /// 复位BL606P/BL608
        /// </summary>
        private void ResetBL608<T>(T obj) where T : class, ICommunicationServer, new()
        {
            // Pulses RTS high, low, then high with 100 ms gaps under resetLock. Exceptions are
            // swallowed here as well.
            try
            {
                lock (resetLock)
                {
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Rts, true);
                    System.Threading.Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Rts, false);
                    System.Threading.Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Rts, true);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 复位RTLXXXXX模块
        /// </summary>
        private void ResetRtlModel()
        {
            // RTL modules use the server's own ModuleReset, with the values passed as they stand,
            // instead of signal lines, and this path takes no lock.
            m_server.ModuleReset(1, 20, 300);
        }
    }
}
