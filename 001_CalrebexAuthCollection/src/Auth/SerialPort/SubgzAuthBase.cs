/*
 * Runs the serial-port authorization sequence for a module reached through a ZigbeeComServer,
 * either as a full write-and-verify pass (Auth) or as a read-only re-check (AuthSecondCheck). Both
 * methods validate input, open the port, build and start the protocol server and hand it to a
 * ZigbeeAuthBll, which performs each device exchange; a failing step returns false with retMsg
 * filled and ends the sequence. The isOrderAuth flag picks the order-based registration and cloud
 * calls over the token-based ones, and adds a cloud parameter check up front. Flags in the
 * device's enter-test-mode response decide which PID, auth key and firmware key steps run. Both
 * finally blocks stop the server and write out the logData gathered by the server's log handler,
 * AuthSecondCheck only when it fails.
 */
using System;
using System.Linq;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// SubgzAuth SUbGz授权基类
    /// </summary>
    public class SubgzAuthBase : SerialPortAuthBase
    {
        /// <summary>
        /// scon 模块自定义串口服务类（协议服务）    
        /// </summary>
        public Module.ProtocolServer.ZigbeeCom.ZigbeeComServer m_server { set; get; }

        /// <summary>
        /// 标识是否是订单授权
        /// 个别模块授权流程与订单授权流程有区别
        /// </summary>
        public bool isOrderAuth { set; get; }

        /// <summary>
        /// Full authorization. After the input checks it enters test mode, or reuses a response
        /// passed in ExternInfo. It then reads the optional fingerprint and the MAC, writes the
        /// optional OEM file, writes and reads back the PID, registers with the cloud, and writes
        /// the auth key and country code. Next it re-enters test mode, re-verifies (token flow
        /// only), writes the firmware key, reads the auth key back and runs the cloud check.
        /// successAmount is set only from the cloud check result, so any earlier exit leaves it 0.
        /// </summary>
        public override bool Auth(string port, int baudRate, Model.AuthInfoModel authInfo, out Model.AuthResultModel retMsg, out int successAmount)
        {
            // Both out values get defaults first, so every return path leaves them assigned.
            retMsg = null;
            successAmount = 0;
            // result is filled by the checks below and set to AuthOK at the end, but this method's
            // finally block judges failure by retMsg.Code instead.
            int result = Code.CommonMsgCode.AuthStart;

            try
            {
                //入参检查
                if (!InputCheck(port, authInfo, out result))
                {
                    // Input errors are reported before the port is opened, so no server is built
                    // on this path.
                    return ReturnMessage(result, out retMsg, false);
                }

                // Only order-based authorization validates the cloud parameters in authInfo; the
                // token flow skips this check.
                if (isOrderAuth)
                {
                    //云端参数检查
                    if (!CloudAuthCheck(authInfo, out result))
                    {
                        return ReturnMessage(result, out retMsg, false);
                    }
                }
                
                //创建串口通信
                var builder = SerialPortConnect(port, baudRate);

                #region 创建串口服务端协议和启动，并注册串口服务端日志事件
                m_server = builder.Build<Module.ProtocolServer.ZigbeeCom.ZigbeeComServer>();
                m_server.Start();
                // Each server log message is forwarded as progress and appended to logData, which
                // the finally block writes out.
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };
                #endregion

                //授权业务类
                var zigbeeAuthBll = new AuthBLL.ZigbeeAuthBll(m_server);

                //进入测试
                var enterTestModeRsp = new Module.ProtocolServer.ZigbeeCom.EnterTestModeRsp();

                // A non-empty ExternInfo means test mode was already entered earlier. Its first
                // element must be an EnterTestModeRsp; otherwise the cast throws and the catch
                // turns the failure into code -1.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    #region 使用前处理的结果
                    enterTestModeRsp = (Module.ProtocolServer.ZigbeeCom.EnterTestModeRsp)authInfo.ExternInfo[0];
                    #endregion
                }
                else
                {
                    #region SwitchTestMode 进入测试模式

                    ResetModel(m_server);// 清空服务端日志消息(进入测试开始授权过程)

                    var enterTestModeReq = new Module.ProtocolServer.ZigbeeCom.EnterTestModeReq()
                    {
                        ChannelNumber = authInfo.channel
                    };

                    // Retry counts and the receive interval come from the EnterTestConfig section.
                    // On failure SwitchTestMode fills retMsg itself, so the method returns false
                    // without calling ReturnMessage.
                    if (!zigbeeAuthBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.sendRetryTimes, 
                        authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryTimes,authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.EnterTestModeOK, 5);

                    #endregion
                }

                // The fingerprint exchange runs only when ZigbeeConfig.getFirmwareFinger is set,
                // and then reports 10 percent.
                if (authInfo.authConfig.ZigbeeConfig.getFirmwareFinger)
                {
                    //是否获取指纹
                    var firmwareFingerRsp = new Module.ProtocolServer.ZigbeeCom.GetFirmwareFingerRsp();
                    if (!zigbeeAuthBll.FirmwareFingerprint(authInfo.m_tokenInfo, ref firmwareFingerRsp, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.FingerprintOK, 10);
                }

                #region 获取Mac
                var mac = new Module.ProtocolServer.ZigbeeCom.MACRsp();
                // The MAC read here is reused by registration, the firmware key request and both
                // cloud checks.
                if (!zigbeeAuthBll.GetMac(ref mac, out retMsg))
                {
                    return false;
                }
                // For the phy6225 chip, matched case-insensitively, a MAC that reads back as
                // sixteen lowercase 'f' characters is treated as a failed read. A null or empty
                // MAC passes this test, and the MAC comparison itself is case-sensitive.
                if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower() == "phy6225" && !string.IsNullOrEmpty(mac?.MAC) && mac.MAC.Equals("ffffffffffffffff"))
                {
                    return ReturnMessage(Code.AuthMsgCode.Phy6225GetMacFail, out retMsg, false);
                }
                SendAuthProgress(Code.AuthMsgCode.GetMacOK, 15);

                #endregion

                // 需要配置OEM文件
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "firmware_config"))
                {
                    #region 配置OEM文件
                    // This block runs when any instructionsV2 entry has the code firmware_config.
                    // The file is downloaded, written to the module and then checked with
                    // CheckParametricFile against the same content, reporting 18 and then 20
                    // percent.
                    string configFile;
                    // 下载 配置OEM文件
                    if (!DownLoadConfigFile(authInfo, out configFile, out retMsg))
                    {
                        return false;
                    }
                    // 写入OEM文件
                    if (!zigbeeAuthBll.ParametricFileTransfer(configFile, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(Code.AuthMsgCode.WriteOEMFileOK, 18);
                    // 读取OEM文件
                    if (!zigbeeAuthBll.CheckParametricFile(configFile, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(Code.AuthMsgCode.ReadConfFileOK, 20);
                    #endregion
                }

                #region 写入Pid
                var pidReq = new Module.ProtocolServer.ZigbeeCom.PIDReq();

                // The PID steps depend on the device's IsWritePid flag, not on the token data.
                // When the flag is set, an empty productId or a standard plate-making request
                // stops authorization before anything is written.
                if (enterTestModeRsp.IsWritePid)
                {
                    if (string.IsNullOrEmpty(authInfo.m_tokenInfo.result.productId))
                    {
                        return ReturnMessage(Code.AuthMsgCode.PidIsEmpty, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.PidIsEmpty));
                    }

                    if (authInfo.standardPlateMaking)
                    {
                        return ReturnMessage(Code.AuthMsgCode.NotSupportStandardplatemaking, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.NotSupportStandardplatemaking));
                    }

                    pidReq.PID = authInfo.m_tokenInfo.result.productId;

                    if (!zigbeeAuthBll.SetPid(pidReq, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.WritePidOK, 22);

                    #region 写入Pid操作后统一读取Pid进行检查
                    var pidRsp = new Module.ProtocolServer.ZigbeeCom.PIDRsp();
                    if (!zigbeeAuthBll.GetPid(ref pidRsp, out retMsg))
                    {
                        return false;
                    }
                    // String inequality is ordinal, so a PID that differs only in letter case
                    // fails the read-back check.
                    if (pidReq.PID != pidRsp.PID)
                    {
                        return ReturnMessage(Code.AuthMsgCode.ReadPidFail, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.ReadPidFail_CheckFail));
                    }

                    SendAuthProgress(Code.AuthMsgCode.ReadPidOK, 23);
                    #endregion
                }
                #endregion

                #region 云端授权注册
                var register = new Model.CloudAuthRspModel();

                // Order authorization registers through Register and token authorization through
                // TokenRegister; either one fills register, whose accessKey and uuid are written
                // to the device below.
                if (isOrderAuth)
                {
                    if (!zigbeeAuthBll.Register(authInfo, mac, ref register, out retMsg))
                    {
                        return false;
                    }
                } 
                else
                {
                    if (!zigbeeAuthBll.TokenRegister(authInfo, mac, ref register, out retMsg))
                    {
                        return false;
                    }
                }

                SendAuthProgress(Code.AuthMsgCode.RegisterOK, 25);

                #endregion

                #region 写入鉴权Key

                // logEncrypt is raised only while keys pass over the port and is lowered right
                // after. The finally block also lowers it, so an exception here cannot leave it
                // raised.
                logEncrypt = true;

                var ZigbeeNWKKeyReq = new Model.AuzkeyReq();

                // The registration's accessKey and uuid go to the device only when the test-mode
                // response sets IsWriteAuthKey.
                if (enterTestModeRsp.IsWriteAuthKey)
                {
                    ZigbeeNWKKeyReq.AuzKey = register.result.accessKey;
                    ZigbeeNWKKeyReq.Uuid = register.result.uuid;
                    if (!zigbeeAuthBll.SetAuzkey(ZigbeeNWKKeyReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(Code.AuthMsgCode.WriteAuzkeyOK, 25);
                }

                logEncrypt = false;
                #endregion

                #region 写入国家码（无线标识）
                // A null or empty country code skips this block, while a non-empty one requires V2
                // support from the device. SetCountryCodeV2 produces countryCodeMac, which
                // GetCountryCode then uses to verify what was written.
                string countryCode = authInfo.m_tokenInfo.result.countryCode;

                string countryCodeMac = string.Empty;
                if (!string.IsNullOrEmpty(countryCode))
                {
                    if (!enterTestModeRsp.IsSupportCountryCodeV2)
                    {
                        return ReturnMessage(Code.AuthMsgCode.WriteCountryCodeFail, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.NoSupportChannelWrite));
                    }

                    #region SetCountryCodeV2
                    if (!zigbeeAuthBll.SetCountryCodeV2(authInfo.m_tokenInfo, ref countryCodeMac, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.WriteCountryCodeOK, 35);
                    #endregion

                    #region 读取国家码

                    if (!zigbeeAuthBll.GetCountryCode(countryCodeMac, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.ReadCountCodeOK, 38);
                    #endregion
                }
                #endregion

                #region 进入测试模式

                // Test mode is entered a second time after the writes, and the new response
                // replaces enterTestModeRsp. So the IsWritePid, IsWriteSN and IsWriteAuthKey flags
                // used below come from this fresh response, even when the first one came from
                // ExternInfo.
                ResetModel(m_server);// 清空服务端日志（进入测试开始授权过程）

                var enterTestModeReq2 = new Module.ProtocolServer.ZigbeeCom.EnterTestModeReq
                {
                    ChannelNumber = authInfo.channel
                };
                if (!zigbeeAuthBll.SwitchTestMode(enterTestModeReq2, ref enterTestModeRsp, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.sendRetryTimes, 
                    authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryTimes,authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(Code.AuthMsgCode.EnterTestModeOK, 45);
                #endregion

                #region 检查写入结果（非订单授权流程）
                // Only the token flow re-reads the country code and PID after re-entering test
                // mode; the order flow relies on the reads done right after each write.
                if (!isOrderAuth)
                {
                    if (!string.IsNullOrEmpty(countryCode))
                    {
                        if (enterTestModeRsp.IsSupportCountryCodeV2)
                        {
                            #region 读取国家码
                            if (!zigbeeAuthBll.GetCountryCode(countryCodeMac, out retMsg))
                            {
                                return false;
                            }
                        }

                        SendAuthProgress(Code.AuthMsgCode.ReadCountCodeOK, 55);
                        #endregion
                    }

                    if (enterTestModeRsp.IsWritePid)
                    {
                        #region 读取Pid
                        var pidRsp = new Module.ProtocolServer.ZigbeeCom.PIDRsp();
                        if (!zigbeeAuthBll.GetPid(ref pidRsp, out retMsg))
                        {
                            return false;
                        }
                        // pidReq still holds the productId set during the write step, and it is
                        // compared with the value the device now reports.
                        if (pidReq.PID != pidRsp.PID)
                        {
                            return ReturnMessage(Code.AuthMsgCode.ReadPidFail, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.ReadPidFail_CheckFail));
                        }

                        SendAuthProgress(Code.AuthMsgCode.ReadPidOK, 60);
                        #endregion
                    }
                }
                #endregion

                #region 写入固件密钥
                // When the device reports IsWriteSN, the firmware key is requested using the
                // token's id and the module MAC, and is then written to the module.
                if (enterTestModeRsp.IsWriteSN)
                {
                    string key = string.Empty;
                    if (!zigbeeAuthBll.GetFirmwareKey(ref key, authInfo.m_tokenInfo.result.id, mac.MAC, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.GetFirmwareKeyOK, 65);

                    var zigbeeFirmwareKeyReq = new Module.ProtocolServer.ZigbeeCom.WriteFirmwareKeyReq();
                    zigbeeFirmwareKeyReq.Key = key;
                    if (!zigbeeAuthBll.SetFirmwareKey(zigbeeFirmwareKeyReq, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.WriteFirmwareKeyOK, 70);
                }
                #endregion

                #region 读取鉴权Key

                logEncrypt = true;

                if (enterTestModeRsp.IsWriteAuthKey)
                {
                    var zigbeeNWKKeyRsp = new Model.AuzkeyRsp();
                    if (!zigbeeAuthBll.GetAuzkey(ref zigbeeNWKKeyRsp, out retMsg))
                    {
                        return false;
                    }

                    // The accessKey read from the device replaces the one from registration, so
                    // the cloud check below validates the key actually stored on the module.
                    register.result.accessKey = zigbeeNWKKeyRsp.AuzKey;

                    // The uuid is compared only when the device response sets Check_uuid.
                    if (zigbeeNWKKeyRsp.Check_uuid && zigbeeNWKKeyRsp.Uuid != register.result.uuid)
                    {
                        return ReturnMessage(Code.AuthMsgCode.ReadAuzkeyFail, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.CommonMsgCode.UuidCheckFail));
                    }

                    SendAuthProgress(Code.AuthMsgCode.ReadAuzkeyOK, 80);
                }
                #endregion

                logEncrypt = false;

                #region 云端检查（调用各个厂商云端接口）
                if (isOrderAuth)
                {
                    // The cloud check sends the MAC and the device's accessKey, and successAmount
                    // is taken from its result. Order and token flows call different cloud APIs.
                    if (!zigbeeAuthBll.CloudCheck(mac, register.result.accessKey, authInfo.cloudAuthReq, out ElleLin.AuthValidateRsp cloudRet, out retMsg))
                    {
                        return false;
                    }

                    successAmount = cloudRet.result.successAmount;
                } else
                {
                    if (!zigbeeAuthBll.TokenCloudCheck(mac, register.result.accessKey, authInfo.cloudAuthReq, out ElleLin.TokenAuthValidateRsp cloudRet, out retMsg))
                    {
                        return false;
                    }

                    successAmount = cloudRet.result.successAmount;
                }
                #endregion

                // Progress reaches 100 only after the cloud check has passed.
                SendAuthProgress(Code.CommonMsgCode.AuthOK, 100);

                // 标志授权成功（放在不能有异常处理）
                result = Code.CommonMsgCode.AuthOK;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as a bad ExternInfo cast or a null inside the token data,
                // becomes failure code -1, with the exception message appended to the prefix.
                return ReturnMessage(-1, out retMsg, false, "授权异常：" + ex.Message);
            }
            finally
            {
                // Failure messages are sent from here, so each failing return path reports once; a
                // null retMsg suppresses the message.
                if (retMsg != null && retMsg.Code != Code.CommonMsgCode.AuthOK) // 失败时发送提示、输出日志
                {
                    SendMessageProgress(Code.CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                // The null-conditional covers a server that was never assigned. The server is
                // stopped whether the run succeeds or fails, and logData is written in every
                // outcome.
                m_server?.Stop();
                logEncrypt = false;

                // 写入日志
                Helper.AuthLogHelper.Write(logData);
            }
        }

        /// <summary>
        /// 授权2.0
        /// </summary>
        /// <param name="port">串口</param>
        /// <param name="baudRate">串口波特率</param>
        /// <param name="authInfo">授权信息</param>
        /// <param name="retMsg">结果信息</param>
        /// <param name="successAmount">成功订单数量</param>
        /// <returns></returns>
        public override bool AuthSecondCheck(string port, int baudRate, Model.AuthInfoModel authInfo, out Model.AuthResultModel retMsg, out int successAmount)
        {
            // The second check reads back what Auth wrote and writes nothing. It enters test mode
            // or reuses ExternInfo, reads the MAC, compares the PID and reads the auth key, then
            // runs the second cloud check with that key. Progress goes 5, 15, 30, 50, 100.
            successAmount = 0;
            // retMsg starts as a failure with Code -1, so it reads as failed until a step
            // overwrites it.
            retMsg = new Model.AuthResultModel() { Code = -1 };

            var chip = authInfo.m_tokenInfo.result.moduleModelChip;
            // Unlike in Auth, the finally block here decides on logging by result, which becomes
            // SecondCheckOK only just before the successful return.
            int result = Code.CommonMsgCode.StartSecondCheck;


            try
            {
                //入参检查
                if (!InputCheck(port, authInfo, out result))
                {
                    return ReturnMessage(result, out retMsg, false);
                }

                if (isOrderAuth)
                {
                    //云端参数检查
                    if (!CloudAuthCheck(authInfo, out result))
                    {
                        return ReturnMessage(result, out retMsg, false);
                    }
                }

                //创建串口通信
                var builder = SerialPortConnect(port, baudRate);

                #region 创建串口服务端协议和启动，并注册串口服务端日志事件
                m_server = builder.Build<Module.ProtocolServer.ZigbeeCom.ZigbeeComServer>();
                m_server.Start();
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };
                #endregion

                //授权业务类
                var zigbeeAuthBll = new AuthBLL.ZigbeeAuthBll(m_server);

                //进入测试
                var enterTestModeRsp = new Module.ProtocolServer.ZigbeeCom.EnterTestModeRsp();

                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    #region 使用前处理的结果
                    enterTestModeRsp = (Module.ProtocolServer.ZigbeeCom.EnterTestModeRsp)authInfo.ExternInfo[0];
                    #endregion
                }
                else
                {
                    #region SwitchTestMode 进入测试模式

                    ResetModel(m_server);// 清空服务端日志消息(进入测试开始授权过程)

                    var enterTestModeReq = new Module.ProtocolServer.ZigbeeCom.EnterTestModeReq()
                    {
                        ChannelNumber = authInfo.channel
                    };

                    if (!zigbeeAuthBll.SwitchTestMode(enterTestModeReq, ref enterTestModeRsp, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.sendRetryTimes, 
                        authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.ZigbeeConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.EnterTestModeOK, 5);

                    #endregion
                }

                #region 获取Mac
                var mac = new Module.ProtocolServer.ZigbeeCom.MACRsp();
                if (!zigbeeAuthBll.GetMac(ref mac, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(Code.AuthMsgCode.GetMacOK, 15);
                #endregion

                #region 读取Pid
                if (enterTestModeRsp.IsWritePid)
                {
                    // The same empty-PID and standard plate-making rejections as in Auth apply
                    // here, even though nothing is written.
                    if (string.IsNullOrEmpty(authInfo.m_tokenInfo.result.productId))
                    {
                        return ReturnMessage(Code.AuthMsgCode.PidIsEmpty, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.PidIsEmpty));
                    }

                    if (authInfo.standardPlateMaking)
                    {
                        return ReturnMessage(Code.AuthMsgCode.NotSupportStandardplatemaking, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.NotSupportStandardplatemaking));
                    }

                    var pidReq = new Module.ProtocolServer.ZigbeeCom.PIDReq();
                    pidReq.PID = authInfo.m_tokenInfo.result.productId;
                    var pidRsp = new Module.ProtocolServer.ZigbeeCom.PIDRsp();
                    if (!zigbeeAuthBll.GetPid(ref pidRsp, out retMsg))
                    {
                        return false;
                    }
                    if (pidReq.PID != pidRsp.PID)
                    {
                        return ReturnMessage(Code.AuthMsgCode.ReadPidFail, out retMsg, false, Code.CodeDescription.GetCurrentCodeDesc(Code.AuthMsgCode.ReadPidFail_CheckFail));
                    }

                    SendAuthProgress(Code.AuthMsgCode.ReadPidOK, 30);
                }
                #endregion

                #region 读取鉴权Key

                logEncrypt = true;

                // ZigbeeNWKKeyRsp is created outside the IsWriteAuthKey check. When the device
                // does not set that flag, the cloud check receives the AuzKey as it was
                // constructed.
                var ZigbeeNWKKeyRsp = new Model.AuzkeyRsp();

                if (enterTestModeRsp.IsWriteAuthKey)
                {
                    if (!zigbeeAuthBll.GetAuzkey(ref ZigbeeNWKKeyRsp, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(Code.AuthMsgCode.ReadAuzkeyOK, 50);
                }

                logEncrypt = false;
                #endregion

                #region 云端检查（调用各个厂商云端接口）
                if (isOrderAuth)
                {
                    // Order and token flows call different second-check APIs, and each yields the
                    // successAmount returned to the caller.
                    if (!zigbeeAuthBll.CloudSecondCheck(mac, ZigbeeNWKKeyRsp.AuzKey, authInfo.cloudAuthReq, out ElleLin.AuthValidateRsp cloudRet, out retMsg))
                    {
                        return false;
                    }

                    successAmount = cloudRet.result.successAmount;
                }
                else
                {
                    if (!zigbeeAuthBll.TokenCloudSecondCheck(mac, ZigbeeNWKKeyRsp.AuzKey, authInfo.cloudAuthReq, out ElleLin.AuthValidateRsp cloudRet, out retMsg))
                    {
                        return false;
                    }

                    successAmount = cloudRet.result.successAmount;
                }
                #endregion

                SendAuthProgress(Code.CommonMsgCode.SecondCheckOK, 100);

                // 标志授权成功（放在不能有异常处理）
                result = Code.CommonMsgCode.SecondCheckOK;

                return true;
            }
            catch (Exception ex)
            {
                return ReturnMessage(-1, out retMsg, false, "授权异常：" + ex.Message);
            }
            finally
            {
                if (retMsg != null && retMsg.Code != Code.CommonMsgCode.SecondCheckOK) // 失败时发送提示、输出日志
                {
                    SendMessageProgress(Code.CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                m_server?.Stop();
                // logData is written only on failure; on success it is not written here.
                if (result != Code.CommonMsgCode.SecondCheckOK)
                {
                    logEncrypt = false;
                    //失败时，写入日志
                    Helper.AuthLogHelper.Write(logData);
                }
            }
        }
    }
}
