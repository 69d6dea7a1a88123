/*
 * Runs the serial-port authorization of a device and a later second check of an already authorized
 * device. Auth validates the inputs, starts a LinuxComServer and wraps it in a LinuxAuthBll. It
 * then enters test mode, writes the data the project's instructions ask for, registers with the
 * cloud and writes the MACs, homekit and matter data. It ends by writing and reading back the
 * config info and running a cloud check. AuthSecondCheck runs the same entry steps, then only
 * reads device values and asks the cloud to confirm them. isOrderAuth switches both methods
 * between order-based and token-based cloud calls, and both stop the server and handle the
 * interaction log in their finally blocks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.CloudModel;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.LinuxCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// State shared by one run lives in m_server, which each finally block stops, and in authData,
    /// which is filled only after every step has passed and is then pushed out through
    /// SendAuthData. isOrderAuth is read many times but never assigned here, so callers must set it
    /// before calling Auth or AuthSecondCheck.
    /// </summary>
    public class LinuxAuthBase : SerialPortAuthBase
    {
        /// <summary>
        /// isOrderAuth
        /// </summary>
        public bool isOrderAuth { get; set; }

        /// <summary>
        /// m_server
        /// </summary>
        public LinuxComServer m_server { get; set; }

        /// <summary>
        /// LinuxInstruction
        /// </summary>
        public List<string> LinuxInstruction = new List<string>()
        {
            "firmware_config",
            "country_code",
            "homekit",
            "ffs",
            "boot_pic",
            "matter",
            "avb_key",
            "report_imei",
            "tyabi3amjj",
            "tyabijcj5y",
            "tyabiupvgd"
        };

        // 每次授权产生的数据，用于授权后回传
        private AuthDataRsp authData = new AuthDataRsp();

        /// <summary>
        /// 授权接口
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        /// <param name="authInfo"></param>
        /// <param name="retMsg"></param>
        /// <param name="successAmount"></param>
        /// <returns></returns>
        public override bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Both out values are set before the try, because early returns and the finally block
            // read retMsg; Code -1 stands for failure until a step or ReturnMessage replaces it.
            successAmount = 0;
            retMsg = new AuthResultModel() { Code = -1 };

            string UUID = authInfo.m_tokenInfo.result.moduleModelChip;
            // authResult becomes AuthOK only just before the successful return, so on every failed
            // or thrown run the finally block writes logData through AuthLogHelper.
            int authResult = CommonMsgCode.AuthStart;

            try
            {
                // Token-based runs stop here, before the port is opened, when firmwareKey equals
                // either of two fixed values; the run returns AuthLimit.
                if (!isOrderAuth)
                {
                    if (authInfo.m_tokenInfo.result.firmwareKey == "keyfa7hya4gfa7g9" || authInfo.m_tokenInfo.result.firmwareKey == "keym557nqw3p8p7m")
                    {
                        authResult = CommonMsgCode.AuthLimit;
                        return ReturnMessage(authResult, out retMsg, false);
                    }
                }

                // SendAuthProgress takes a message code and a progress value; the values in this
                // method climb from 2 to 100 on success.
                SendAuthProgress(AuthMsgCode.AuthInputCheck, 2);
                // 输入字段检查
                if (!InputCheck(port, authInfo, out authResult))
                {
                    // InputCheck sets authResult to the failure code, and ReturnMessage turns that
                    // code into retMsg.
                    return ReturnMessage(authResult, out retMsg, false);
                }

                // Only order-based runs ask the cloud whether authorization is allowed;
                // token-based runs skip this check.
                if (isOrderAuth)
                {
                    //云端授权能力检查
                    if (!CloudAuthCheck(authInfo, out authResult))
                    {
                        return ReturnMessage(authResult, out retMsg, false);
                    }
                }

                // 检查当前工程指令是否包含需固件指令
                string lackInstructions = "";
                // CheckInstructions compares the LinuxInstruction list with the project's
                // instructions; on failure lackInstructions becomes the detail text of
                // DismatchInstruction.
                if (!CheckInstructions(LinuxInstruction, authInfo.m_tokenInfo.result.instructions, out lackInstructions))
                {
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, lackInstructions);
                }

                // 连接串口
                var builder = SerialPortConnect(port, baudRate);
                // The server is stored in the property rather than a local so that the finally
                // block can stop it on any exit after this point.
                m_server = builder.Build<LinuxComServer>();
                m_server.Start();
                //输出交互日志
                TyEventHandler<ComLogInfo> logHandler = (object sender, ComLogInfo arg) =>
                {
                    // Each interaction frame is both reported to listeners and appended to logData
                    // for this port. The handler is kept in a named local so the boot picture step
                    // can detach it and attach it again.
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };
                m_server.ServerLogEvent += logHandler;//注册授权交互日志事件

                // From here on every device command goes through this LinuxAuthBll, which shares
                // the started server.
                LinuxAuthBll linuxAuth = new LinuxAuthBll(m_server);

                //根据规则是否需要是否进入产测检查
                string flag = string.Empty;
                // The test-mode response decides later steps: WriteFirmwareKey gates the firmware
                // key write, HomekitType must agree with the homekit instruction, and
                // LocalAuthSign and WritePskKey gate the local sign and key check steps.
                LinuxEnterTestModeRsp linuxEnterTestModeRsp = new LinuxEnterTestModeRsp();

                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    // A non-empty ExternInfo means a test-mode response obtained earlier is reused
                    // and EnterTestMode is skipped. Its first element must be a
                    // LinuxEnterTestModeRsp, or the cast throws and the catch returns code -1.
                    linuxEnterTestModeRsp = (LinuxEnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    //进入产测检查
                    if (!linuxAuth.EnterTestMode(ref linuxEnterTestModeRsp, authInfo.authConfig.LinuxConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        // Bare false returns rely on the called method having already filled
                        // retMsg with its own failure code and detail.
                        return false;
                    }
                }
                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 10);

                if (isOrderAuth)
                {
                    // IMEI handling runs only for order-based runs whose instructions include
                    // report_imei.
                    if (authInfo.m_tokenInfo.result.instructions.Contains("report_imei"))
                    {
                        // 获取IMEI
                        string imei = "";
                        if (!linuxAuth.ReadImei(ref imei, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadImeiOK, 10);

                        // IMEI上报
                        if (!CalrebexCloudHelp.ReportImei(authInfo.orderCode, authInfo.cloudAuthReq.sn, imei, out retMsg))
                        {
                            return false;
                        }
                        // The thread then sleeps one second before ReportImeiCheck queries the
                        // same orderCode, sn and imei that were just reported.
                        SendAuthProgress(AuthMsgCode.IMEIReportOK, 10);

                        //延时
                        Thread.Sleep(1000);

                        // IMEI校验
                        if (!CalrebexCloudHelp.ReportImeiCheck(authInfo.orderCode, authInfo.cloudAuthReq.sn, imei, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.CheckIMEIReportOK, 10);
                    }
                }

                bool isMacSucceed = false;
                // If the board MAC can't be read, MACAddress may stay empty. It then differs from
                // the MAC the cloud assigns, so the later comparison writes the cloud MAC to the
                // board.
                string MACAddress = string.Empty;
                // 读取主板MAC
                linuxAuth.ReadMasterMAC(ref MACAddress, out retMsg);//有时候固件如果没写MAC，回传的数据会有错帧，所以不判断成功与否
                SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 18);

                // 写入国家简码
                if (authInfo.m_tokenInfo.result.instructions.Contains("country_code") && !string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    // Both the country_code instruction and a non-empty countryCode are needed;
                    // the read-back that follows compares the device value with the same
                    // countryCode.
                    if (!linuxAuth.WriteCountCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 20);

                    //读取国家简码
                    if (!linuxAuth.ReadCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }

                #region 固件配置指令

                if (authInfo.m_tokenInfo.result.instructions.Contains("firmware_config"))
                {
                    // DownLoadConfigFile returns the location of the downloaded config, and
                    // WriteOemFile writes it to the device using json2binPath.
                    string fileUrl = "";
                    //下载固件配置
                    if (!DownLoadConfigFile(authInfo, out fileUrl, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 30);

                    //写入ota_info.conf                     
                    if (!linuxAuth.WriteOemFile(fileUrl, authInfo.json2binPath, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 35);
                }

                if (authInfo.m_tokenInfo.result.instructions.Contains("boot_pic"))
                {
                    SendAuthProgress(AuthMsgCode.DownloadingBootPicture, 40);
                    //下载开机图片
                    string pictureFilePath;
                    // The picture is fetched using the token id and bootPictureUrl;
                    // pictureFilePath then feeds WriteBootPicture.
                    if (!linuxAuth.DownLoadBootPicture(authInfo.m_tokenInfo.result.id, authInfo.m_tokenInfo.result.bootPictureUrl, out pictureFilePath, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.WritingBootPicture, 45);
                    m_server.ServerLogEvent -= logHandler;//去除交互日志事件，因为固件会一直发45 45, 每发一次就会打印一次,太多了，一个步骤打印一次或两次
                    //写入开机图片
                    if (!linuxAuth.WriteBootPicture(pictureFilePath, out retMsg))
                    {
                        return false;
                    }
                    m_server.ServerLogEvent += logHandler;
                    // Frames sent while the handler was detached are missing from logData, so one
                    // success line is appended by hand to keep a record of the step.
                    logData += "writebootpictureSuccess+ \r\n";
                    SendAuthProgress(AuthMsgCode.WriteBootPictureOK, 50);
                }
                #endregion

                //指令中有Firmware key, 才写
                if (!string.IsNullOrEmpty(linuxEnterTestModeRsp.WriteFirmwareKey))
                {
                    // The key written is the token's firmwareKey, and ReadFirmwareKey compares the
                    // device value against that same key.
                    if (!linuxAuth.WriteFirmwareKey(authInfo.m_tokenInfo.result.firmwareKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteFirmKeyOK, 55);

                    if (!linuxAuth.ReadFirmwareKey(authInfo.m_tokenInfo.result.firmwareKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadFirmKeyOK, 60);
                }

                #region 云端下发V2指令
                // Each instructionsV2 entry is checked against three codes on its own. An entry
                // matching none is skipped, and a repeated entry is written and read again. A
                // matching entry with an empty extConfig stops the run with a code specific to
                // that instruction.
                foreach (InstructionModel instructionModel in authInfo.m_tokenInfo.result.instructionsV2)
                {
                    //写入电池参数到固件
                    if (instructionModel.code == "tyabijcj5y")
                    {
                        if (string.IsNullOrEmpty(instructionModel.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.BatteryInfoEmpty, 60);
                            // The failure uses the code's own description as its detail, after the
                            // same code has been sent as progress.
                            return FunctionHelper.ReturnMessage(AuthMsgCode.BatteryInfoEmpty, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.BatteryInfoEmpty), false);
                        }

                        //写入Linux电池参数
                        if (!linuxAuth.WriteBatteryInfo(instructionModel.extConfig, out retMsg))
                        {
                            // extConfig is passed unchanged to the write and to the read-back,
                            // which compares the device value with it.
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteBatteryInfoOK, 60);

                        //读取Linux电池参数
                        if (!linuxAuth.ReadBatteryInfo(instructionModel.extConfig, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadBatteryInfoOK, 60);
                    }

                    //写入从云端获取的URL,ConfigId到固件
                    if (instructionModel.code == "tyabi3amjj")
                    {
                        if (string.IsNullOrEmpty(instructionModel.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.UrlAndConfigEmpty, 60);
                            return FunctionHelper.ReturnMessage(AuthMsgCode.UrlAndConfigEmpty, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.UrlAndConfigEmpty), false);
                        }

                        //写入Linux URL和ConfigId
                        if (!linuxAuth.WriteUrlAndConfigInfo(instructionModel.extConfig, out retMsg))
                        {
                            // As with the previous instruction, the same extConfig string drives
                            // both the write and the read-back check.
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteUrlAndConfigOk, 60);

                        //读取Linux URL和ConfigId
                        if (!linuxAuth.ReadUrlAndConfigInfo(instructionModel.extConfig, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadUrlAndConfigOk, 60);
                    }
                    //写入默认语言类型
                    if (instructionModel.code == "tyabiupvgd")
                    {
                        if (string.IsNullOrEmpty(instructionModel.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.DefaultLanguageEmpty, 60);
                            return FunctionHelper.ReturnMessage(AuthMsgCode.DefaultLanguageEmpty, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.DefaultLanguageEmpty), false);
                        }
                        // extConfig is parsed as JSON and only its languageType property is used;
                        // for {"languageType":"en"} the value en is written and then read back for
                        // comparison.
                        string languageType = JsonConvert.DeserializeAnonymousType(instructionModel.extConfig, new { languageType = "" }).languageType; //语言类型
                        if (!linuxAuth.WriteDefaultLanguage(languageType, out retMsg))
                        {
                            return false;
                        }

                        //读取默认语言类型
                        if (!linuxAuth.ReadDefaultLanguage(languageType, out retMsg))
                        {
                            return false;
                        }

                        // Unlike the other V2 instructions, no progress is sent between the write
                        // and the read-back; one report follows both.
                        SendAuthProgress(AuthMsgCode.WriteDefaultLanguageOk, 60);
                    }
                }
                #endregion

                // authRsp is filled by Register or RegisterToken, and its result later supplies
                // mac, uuid, accessKey, pskKey and structMac.
                CloudAuthRspModel authRsp = new CloudAuthRspModel();
                if (isOrderAuth)
                {
                    // 云端授权
                    if (!linuxAuth.Register(authInfo, MACAddress, ref authRsp, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                    {
                        // In token-based runs with the matter instruction, an empty sn is fetched
                        // from the cloud by token id, so that RegisterToken and the later sn-based
                        // calls receive a value.
                        if (string.IsNullOrEmpty(authInfo.cloudAuthReq.sn))
                        {
                            if (!CalrebexCloudHelp.GetTokenSn(authInfo.m_tokenInfo.result.id, ref authInfo.cloudAuthReq.sn, out retMsg))
                            {
                                return false;
                            }
                        }
                    }

                    // 云端授权
                    if (!linuxAuth.RegisterToken(authInfo, MACAddress, ref authRsp, out retMsg))
                    {
                        return false;
                    }
                }
                SendAuthProgress(AuthMsgCode.RegisterOK, 65);

                // This branch applies only when the cloud response has no or an empty structMac
                // list; the main MAC the cloud assigned overrides the one read from the board
                // whenever the two differ.
                if (authRsp?.result?.structMac == null || authRsp.result.structMac.Count == 0)
                {
                    // 比较MAC
                    if (authRsp.result.mac != MACAddress)
                    {
                        // 写入主MAC
                        if (!linuxAuth.WriteMasterMAC(authRsp.result.mac, out retMsg))
                        {
                            return false;
                        }
                        // After writing, the MAC is read again into MACAddress, so later steps
                        // such as the cloud check use the value the device now reports.
                        SendAuthProgress(AuthMsgCode.WriteMasterMacOK, 66);

                        // 再次读取主MAC
                        if (!linuxAuth.ReadMasterMAC(ref MACAddress, out retMsg))
                        {
                            return false;
                        }

                        // 比较MAC
                        if (MACAddress != authRsp.result.mac)
                        {
                            // A successful re-read that still differs fails the run, and the
                            // detail names both the written MAC and the MAC read back.
                            return ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_Mismatch) + ":写入的主MAC值是" + authRsp.result.mac + "，固件读取的主MAC值是" + MACAddress);
                        }
                        SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 68);
                    }
                }

                if (authRsp?.result?.structMac != null && authRsp?.result?.structMac?.Count > 0)
                {
                    // 定义一个变量来存储结果
                    string firstMacWithAuthMacY = authRsp.result.structMac.Find(cap => cap.authMac == "Y").mac;
                    // Find returns the first entry flagged authMac "Y", and its mac must equal
                    // result.mac. For example, a structMac entry of AA with a result.mac of BB
                    // stops the run with AuthMacNotSelfconsistent.
                    if (authRsp.result.mac != firstMacWithAuthMacY)
                    {
                        return ReturnMessage(AuthMsgCode.AuthMacNotSelfconsistent, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthMacNotSelfconsistent) + "structMac是" + firstMacWithAuthMacY + "，常规MAC值是" + authRsp.result.mac);
                    }
                    // This branch uses the same write, re-read and compare sequence as the branch
                    // for an empty structMac.
                    if (authRsp.result.mac != MACAddress)
                    {
                        //写入主MAC
                        if (!linuxAuth.WriteMasterMAC(authRsp.result.mac, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteMasterMacOK, 66);

                        //再次读取主MAC
                        if (!linuxAuth.ReadMasterMAC(ref MACAddress, out retMsg))
                        {
                            return false;
                        }

                        //比较MAC
                        if (MACAddress != authRsp.result.mac)
                        {
                            return ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_Mismatch) + ":写入的主MAC值是" + authRsp.result.mac + "，固件读取的主MAC值是" + MACAddress);
                        }
                        SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 68);
                    }

                    //删除标记为authMac的元素
                    authRsp.result.structMac.RemoveAll(cap => cap.authMac == "Y");

                    //写
                    for (int i = 0; i < authRsp.result.structMac.Count; i++)
                    {
                        // After entries flagged "Y" are removed, the remaining ones are numbered
                        // from 1. For example, with [A(Y), B, C], B goes to slave slot 1 and C
                        // goes to slot 2.
                        bool writeMacResult = linuxAuth.WriteSlaveMAC(i + 1, authRsp.result.structMac[i].mac, out retMsg);
                        if (!writeMacResult)
                        {
                            return false;
                        }
                    }
                    //macId整体读
                    for (int i = 0; i < authRsp.result.structMac.Count; i++)
                    {
                        // All slave MACs are written before any is read back; each read compares
                        // its slot with the mac at the same list position.
                        bool readMacResult = linuxAuth.ReadSlaveMACThenCheck(i + 1, authRsp.result.structMac[i].mac, out retMsg);
                        if (!readMacResult)
                        {
                            return false;
                        }
                    }
                    SendAuthProgress(AuthMsgCode.WriteSlaveMacOK, 69);
                }

                // Homekit
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    // The homekit instruction requires the firmware to report HomekitType "1" or
                    // "2"; the else branch rejects the reverse mismatch, so the instruction and
                    // the firmware must agree in both directions.
                    if (linuxEnterTestModeRsp.HomekitType != "1" && linuxEnterTestModeRsp.HomekitType != "2")
                    {
                        return ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomekitSupportNoMatch_Firm));
                    }

                    GetHomeKitDataRsp homeKitData = new GetHomeKitDataRsp();
                    // WriteHomekitAtoken fills expectedHomeKitData, which
                    // ReadHomekitAtokenAndCheck then compares with what the device returns.
                    WriteHomekitAtokenReq expectedHomeKitData = new WriteHomekitAtokenReq();

                    // 获取homekit数据
                    if (isOrderAuth)
                    {
                        //订单授权读取
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref homeKitData, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //token授权读取
                        if (!CalrebexCloudHelp.GetHomekitByUuid(authRsp.result.uuid, ref homeKitData, out retMsg))
                        {
                            // Token-based runs look up homekit data by the uuid from registration,
                            // while order-based runs use sn.
                            return false;
                        }
                    }
                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 21);

                    // 写入HomeKit数据
                    if (!linuxAuth.WriteHomekitAtoken(homeKitData, authInfo.cloudAuthReq.sn, ref expectedHomeKitData, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteHomeKitOK, 22);

                    // 校验HomeKit数据
                    if (!linuxAuth.ReadHomekitAtokenAndCheck(expectedHomeKitData, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 22);

                    // Only HomekitType "2" additionally receives the homekit file, written from
                    // the same homeKitData and sn.
                    if (linuxEnterTestModeRsp.HomekitType == "2")
                    {
                        //写入homekit.file
                        if (!linuxAuth.WriteHomekitFile(homeKitData, authInfo.cloudAuthReq.sn, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteHomekitFileOK, 24);
                    }

                    // 检查HomeKit数据
                    ReportHomekitDataUsedReq checkReq = new ReportHomekitDataUsedReq()
                    {
                        sn = authInfo.cloudAuthReq.sn,
                        auuid = homeKitData.result.auuid,
                        atoken = homeKitData.result.atoken
                    };

                    if (isOrderAuth)
                    {
                        //订单授权检查
                        if (!CalrebexCloudHelp.CheckHomekit(checkReq, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //token授权检查
                        checkReq.uuid = authRsp.result.uuid;//填入
                        // The token check sends the same sn, auuid and atoken as the order check,
                        // plus the registered uuid.
                        if (!CalrebexCloudHelp.CheckHomekitToken(checkReq, out retMsg))
                        {
                            return false;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.CheckHomeKitOK, 25);
                }
                else
                {
                    if (linuxEnterTestModeRsp.HomekitType == "1" || linuxEnterTestModeRsp.HomekitType == "2")
                    {
                        // The firmware reports homekit support but the project's instructions
                        // don't include homekit, so the run stops with a token-side mismatch code.
                        return ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomekitSupportNoMatch_Token));
                    }
                }

                // Matter
                if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    PublicKeyRsp publicKeyRsp = new PublicKeyRsp();

                    // 获取字符设备公钥
                    if (!linuxAuth.GetMatterKeySL(SetCertificateTypeEnum.publicKeyMatter, ref publicKeyRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadPublicKeyOK, 70);

                    DeviceAuthResAssignRsp deviceAuthResAssignRsp = new DeviceAuthResAssignRsp();

                    DeviceAuthResAssignReq deviceAuthResAssignReq = new DeviceAuthResAssignReq();
                    deviceAuthResAssignReq.tokenId = authInfo.m_tokenInfo.result.id;
                    deviceAuthResAssignReq.uuid = authRsp.result.uuid;

                    //获取matter N元组
                    if (!CalrebexCloudHelp.GetDeviceAuthResAssign(-1, deviceAuthResAssignReq, publicKeyRsp, ref deviceAuthResAssignRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetResAssignOK, 72);

                    // 写入DAC证书
                    if (!linuxAuth.WriteCertificate(SetCertificateTypeEnum.matterDacCrt, deviceAuthResAssignRsp?.result?.matter_resource.dacCrt, deviceAuthResAssignRsp.result.matter_resource.crc32DacCrt, out string errMsg))
                    {
                        // WriteCertificate reports failure through errMsg rather than retMsg, so
                        // each call is wrapped with its own failure code.
                        return ReturnMessage(AuthMsgCode.WriteDACCrtFail, out retMsg, false, errMsg);
                    }
                    SendAuthProgress(AuthMsgCode.WriteDACCrtOK, 75);

                    // 写入 PAI证书
                    if (!linuxAuth.WriteCertificate(SetCertificateTypeEnum.matterPaiCrt, deviceAuthResAssignRsp.result.matter_resource.paiCrt, deviceAuthResAssignRsp.result.matter_resource.crc32PaiCrt, out errMsg))
                    {
                        return ReturnMessage(AuthMsgCode.WritePAICrtFail, out retMsg, false, errMsg);
                    }
                    SendAuthProgress(AuthMsgCode.WritePAICrtOK, 79);

                    // 写入matter N元组
                    if (!linuxAuth.WriteMatterResource(SetCertificateTypeEnum.matterResource, deviceAuthResAssignRsp?.result?.matter_resource, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteMatterResOK, 80);
                }

                // 授权成功写入，授权制动，写authkey、pskkey等。
                logEncrypt = true;
                // logEncrypt stays true from just before this request until the read-back
                // succeeds. On an early return the finally block sets it back to false.
                WriteConfigInfoReq writeConfigInfoReq = new WriteConfigInfoReq()
                {
                    AuthKey = authRsp.result.accessKey,
                    UUID = authRsp.result.uuid,
                    PID = authInfo.m_tokenInfo.result.productId,
                    IsProductionTest = authInfo.m_tokenInfo.result.test,
                    ApSSID = authInfo.m_tokenInfo.result.wifiHotspotName,
                    ApPWD = authInfo.m_tokenInfo.result.wifiPassword,
                    PskKey = authRsp.result.pskKey
                };

                //写入Linux授权信息        
                if (!linuxAuth.WriteConfigInfo(writeConfigInfoReq, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 82);

                //读取Linux授权信息
                if (!linuxAuth.ReadConfigInfo(writeConfigInfoReq, out ReadConfigInfoRsp readConfigInfoRsp, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 85);
                logEncrypt = false;
                // 写入本地验签信息
                if (linuxEnterTestModeRsp.LocalAuthSign)
                {
                    //获取安全芯片本地验签请求
                    if (!linuxAuth.ReadLocalSignHash(out string reqHash, out retMsg))
                    {
                        // The device supplies a hash, the cloud returns local_certificate for it,
                        // and that result is serialized to JSON and written with its CRC32.
                        // ReadLocalSignResult then confirms the device accepted it.
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignHashOK, 88);

                    DeviceAuthResAssignRsp deviceAuthResAssignRsp = new DeviceAuthResAssignRsp();

                    //云端加密
                    if (!CalrebexCloudHelp.GetDeviceLocalSignfAssign(authRsp.result.uuid, authInfo.m_tokenInfo.result.id, reqHash, ref deviceAuthResAssignRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignResOK, 88);

                    string localSignJsonResults = JsonConvert.SerializeObject(deviceAuthResAssignRsp.result.local_certificate);

                    if (!linuxAuth.WriteCertificate(SetCertificateTypeEnum.localAuthSignMessage, localSignJsonResults, FileToCRC32.GetCRC32(localSignJsonResults), out string errMsg))
                    {
                        return ReturnMessage(AuthMsgCode.WriteLocalSignResFail, out retMsg, false, errMsg);
                    }
                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 88);

                    //写入安全芯片本地验签请求
                    if (!linuxAuth.ReadLocalSignResult(out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 88);
                }

                // 密钥校验
                if (linuxEnterTestModeRsp.WritePskKey)
                {
                    // KeyCheck uses the UUID and PskKey read back from the device, not the values
                    // that were sent.
                    if (!linuxAuth.KeyCheck(readConfigInfoRsp.UUID, readConfigInfoRsp.PskKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.KeyCheckOK, 90);
                }

                if (isOrderAuth)
                {
                    // 云端核查
                    if (!linuxAuth.CloudCheck(MACAddress, authInfo, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    // 云端核查
                    if (!linuxAuth.CloudCheckToken(MACAddress, authInfo.cloudAuthReq, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                // authData takes the cloud-assigned MAC and uuid only after every step has passed,
                // then goes out through SendAuthData.
                authData.Mac = authRsp.result.mac;
                authData.Uuid = authRsp.result.uuid;
                SendAuthData(authData);//授权成功回传数据
                SendAuthProgress(CommonMsgCode.AuthOK, 100);

                // Setting AuthOK here is what keeps the finally block from writing the failure
                // log.
                authResult = CommonMsgCode.AuthOK;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed ExternInfo cast or a missing response field,
                // becomes code -1 with the exception message. The finally block still runs.
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // Any retMsg code other than AuthOK is reported with its description and detail
                // before the server is stopped.
                if (retMsg != null && retMsg.Code != CommonMsgCode.AuthOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }

                // The server is stopped on every exit that got past its creation, and logEncrypt
                // is reset in case a return happened while it was on.
                m_server?.Stop();
                logEncrypt = false;
                if (authResult != CommonMsgCode.AuthOK)
                {
                    logEncrypt = false;
                    AuthLogHelper.Write(logData);
                }
            }
        }

        /// <summary>
        /// 授权二次检查接口
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        /// <param name="authInfo"></param>
        /// <param name="retMsg"></param>
        /// <param name="successAmount"></param>
        /// <returns></returns>
        public override bool AuthSecondCheck(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Re-verifies a device after authorization. Apart from test-mode entry, it calls only
            // LinuxAuthBll read and key-check methods and cloud queries, ending with successAmount
            // and authData from the values the device reports.
            successAmount = 0;
            retMsg = new AuthResultModel() { Code = -1 };

            string UUID = authInfo.m_tokenInfo.result.moduleModelChip;
            // Unlike Auth, this method's finally block writes the log on every exit, so authResult
            // only marks the success code.
            int authResult = CommonMsgCode.StartSecondCheck;

            try
            {
                SendAuthProgress(AuthMsgCode.AuthInputCheck, 2);
                // 输入字段检查
                if (!InputCheck(port, authInfo, out authResult))
                {
                    return ReturnMessage(authResult, out retMsg, false);
                }

                if (isOrderAuth)
                {
                    //云端授权能力检查
                    if (!CloudAuthCheck(authInfo, out authResult))
                    {
                        return ReturnMessage(authResult, out retMsg, false);
                    }
                }

                // 检查当前工程指令是否包含需固件指令
                string lackInstructions = "";
                if (!CheckInstructions(LinuxInstruction, authInfo.m_tokenInfo.result.instructions, out lackInstructions))
                {
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, lackInstructions);
                }

                // 连接串口
                var builder = SerialPortConnect(port, baudRate);
                m_server = builder.Build<LinuxComServer>();
                m_server.Start();
                //输出交互日志
                m_server.ServerLogEvent += (object sender, ComLogInfo arg) =>
                {
                    // This handler is an anonymous lambda that is never detached; the server is
                    // stopped in finally.
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };

                LinuxAuthBll linuxAuth = new LinuxAuthBll(m_server);

                // 进入产测检查
                LinuxEnterTestModeRsp linuxEnterTestModeRsp = new LinuxEnterTestModeRsp();
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    linuxEnterTestModeRsp = (LinuxEnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    //进入产测检查
                    if (!linuxAuth.EnterTestMode(ref linuxEnterTestModeRsp, authInfo.authConfig.LinuxConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }
                }
                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 10);

                // 读取国家简码
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    // The country code is read whenever countryCode is non-empty, even without the
                    // country_code instruction that Auth requires for its write.
                    if (!linuxAuth.ReadCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }

                // 读取授权信息
                logEncrypt = true;
                // This overload takes no expected values; the UUID and PskKey it reads become the
                // input for the key check and the cloud query.
                if (!linuxAuth.ReadConfigInfo(out ReadConfigInfoRsp readConfigInfoRsp, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 45);
                logEncrypt = false;

                // 密钥校验
                if (linuxEnterTestModeRsp.WritePskKey)
                {
                    if (!linuxAuth.KeyCheck(readConfigInfoRsp.UUID, readConfigInfoRsp.PskKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.KeyCheckOK, 50);
                }

                // 读取主板MAC
                string MACAddress = "";
                // Unlike Auth, a failed MAC read stops the second check here.
                if (!linuxAuth.ReadMasterMAC(ref MACAddress, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.GetMacOK, 80);

                if (!isOrderAuth && authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    //根据固件中读取到的UUID，从云端获取FFS_TOKEN并获取其中的SN
                    GetFFSTokenRsp getFFSTokenRsp = new GetFFSTokenRsp();
                    // In token-based runs with matter, the sn is looked up from the device's UUID
                    // and replaces cloudAuthReq.sn, so CloudSecondCheckToken receives that sn.
                    if (!CalrebexCloudHelp.UuidGetSn_Token(readConfigInfoRsp.UUID, ref getFFSTokenRsp, out retMsg))
                    {
                        return false;
                    }

                    authInfo.cloudAuthReq.sn = getFFSTokenRsp.result.serialNumber;
                }

                if (isOrderAuth)
                {
                    // 云端查询
                    if (!linuxAuth.CloudSecondCheck(MACAddress, authInfo, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    // 云端查询
                    if (!linuxAuth.CloudSecondCheckToken(MACAddress, authInfo.cloudAuthReq, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }


                // authData comes from the device's MAC and UUID here, whereas Auth uses the cloud
                // registration response.
                authData.Mac = MACAddress;
                authData.Uuid = readConfigInfoRsp.UUID;
                SendAuthData(authData);//授权成功回传数据
                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);

                authResult = CommonMsgCode.SecondCheckOK;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception becomes code -1 with its message, and the finally block still
                // reports it, stops the server and writes the log.
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // Any code other than SecondCheckOK is reported, so a successful run sends no
                // failure message.
                if (retMsg != null && retMsg.Code != CommonMsgCode.SecondCheckOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }

                m_server?.Stop();
                logEncrypt = false;
                AuthLogHelper.Write(logData);
            }
        }

    }
}
