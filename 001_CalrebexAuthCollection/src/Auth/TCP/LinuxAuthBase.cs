/*
 * Runs a full authorization of a Linux-based device module over a host and port link, and a second
 * read-only check of a device that has already been authorized. Both entry points check their
 * input, build and start a LinuxComServer, route its log events into progress reports and the
 * shared logData buffer, and pass the server to a LinuxAuthBll that carries out each device
 * command. Auth works through a fixed sequence. It enters test mode, optionally reports the IMEI,
 * and writes the country code, OEM config, boot picture and firmware key. It then writes the
 * instructionsV2 extras, registers with the cloud, writes master and slave MACs, homekit and
 * matter data, config keys and the local OTA signature, checks the PSK and confirms with the
 * cloud. Each step returns at its first failure with retMsg filled in, and the finally block
 * reports any code other than success, stops the server and writes the log. isOrderAuth chooses
 * between the work-order and token variants of every cloud call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.LinuxCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.TCP

{
    /// <summary>
    /// Overrides Auth and AuthSecondCheck. Both methods reuse the instance fields m_server and
    /// authData, and each call replaces m_server with a newly built server when it connects.
    /// </summary>
    public class LinuxAuthBase : TcpAuthBase
    {
        /// <summary>
        /// 是否是工单或着是token授权
        /// </summary>
        public bool isOrderAuth { set; get; }
        /// <summary>
        /// 链接设备与数据加解密服务
        /// </summary>
        public LinuxComServer m_server { get; set; }

        /// <summary>
        /// 授权指令
        /// </summary>
        public List<string> LinuxInstruction = new List<string>
        {
            "firmware_config","country_code","homekit","ffs","boot_pic","matter","avb_key","report_imei","tyabi3amjj","tyabijcj5y", "tyabiupvgd"
        };

        /// <summary>
        /// Holds the MAC and UUID that are passed to SendAuthData after a successful run. This
        /// single object is overwritten by every successful Auth or AuthSecondCheck call on the
        /// instance.
        /// </summary>
        private global::Calrebex.AuthCollection.Model.AuthDataRsp authData = new AuthDataRsp();

        /// <summary>
        /// Auth 授权
        /// </summary>
        /// <param name="hostName">主机名</param>
        /// <param name="port">串口（模块串口</param>
        /// <param name="authInfo">输入实体类（包含产品KEY，产品秘匙，产品PID，授权码，授权类型，TOKEN</param>
        /// <param name="retMsg">返回信息</param>
        /// <param name="successAmount">授权成功个数</param>
        /// <returns></returns>
        public override bool Auth(string hostName, int port, AuthInfoModel authInfo,
           out AuthResultModel retMsg, out int successAmount)
        {
            // The out parameters are set first so that every early return and the finally block
            // see a non-null retMsg with Code -1 until a step replaces it. successAmount stays 0
            // unless the final cloud confirmation sets it.
            successAmount = 0;
            retMsg = new AuthResultModel() { Code = -1 };
            var data = "";
            var keep = authInfo.m_tokenInfo.result.moduleModelChip;
            int code = CommonMsgCode.AuthStart;
            // ret starts true and only changes on failure paths, where it is set false or takes
            // ReturnMessage's result. A run that reaches the end therefore returns true.
            bool ret = true;
            string strErr;
            try
            {
                /*授权前准备阶段*/
                if (!InputCheck(hostName, port, authInfo, out code))
                {
                    // InputCheck validates host, port and authInfo before any connection exists.
                    // On failure its code is turned into retMsg by ReturnMessage, and that call's
                    // return value becomes the method's result.
                    ret = ReturnMessage(code, out retMsg);
                    return ret;
                }
                // Only work-order runs are validated against the cloud at this point. Token runs
                // skip CloudAuthCheck.
                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code))
                    {
                        ret = ReturnMessage(code, out retMsg);
                        return ret;
                    }
                }

                // Every instruction named in the token must appear in LinuxInstruction. Any other
                // instruction fails the run with DismatchInstruction and strErr as detail, before
                // the device is contacted.
                if (!CheckInstructions(LinuxInstruction, authInfo.m_tokenInfo.result.instructions, out strErr))
                {
                    ret = ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, errMsg: strErr);
                    return ret;
                }
                // The connection uses LocalHostName when it is supplied along with host and port.
                // Once Start runs, the finally block's m_server?.Stop() closes the link on every
                // later exit path, whether the run succeeds, fails or throws.
                var builder = HostPortConnect(hostName, port, authInfo.LocalHostName);
                m_server = builder.Build<LinuxComServer>();
                m_server.Start();

                // The handler is kept in a local variable so the same delegate can be detached and
                // reattached around the boot-picture write. Each log entry is forwarded as
                // progress and appended to logData, labelled with LocalHostName when it is set and
                // with host:port otherwise.
                TyEventHandler<Calrebex.Model.ComLogInfo> callback = (sender, arg) =>
                {
                    SendLogProgress(arg);
                    if (string.IsNullOrEmpty(authInfo.LocalHostName))
                        GetPortLog(ref logData, $"{hostName}:{port}", arg);
                    else
                        GetPortLog(ref logData, authInfo.LocalHostName ?? "", arg);
                };
                m_server.ServerLogEvent += callback;

                //授权
                LinuxAuthBll linuxBll = new LinuxAuthBll(m_server);

                //进入测试模式
                data = string.Empty;
                LinuxEnterTestModeRsp linuxInfo = new LinuxEnterTestModeRsp();
                // EnterTestMode fills linuxInfo with firmware flags that later steps branch on:
                // WriteFirmwareKey, HomekitType, LocalAuthSign and WritePskKey. For that reason it
                // must run before all of them. The send retries, receive retries and receive
                // interval come from LinuxConfig.EnterTestConfig.
                if (!linuxBll.EnterTestMode(ref linuxInfo, authInfo.authConfig.LinuxConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    ret = false;
                    return ret;
                }
                else
                {
                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 10);
                }

                if (isOrderAuth)
                {
                    // The IMEI path runs only for work orders whose token lists report_imei. The
                    // IMEI is read from the device, reported against orderCode and sn, and after a
                    // one-second pause the cloud is asked to confirm that report. A failure at any
                    // of the three calls ends the run.
                    if (authInfo.m_tokenInfo.result.instructions.Contains("report_imei"))
                    {
                        var imei = "";
                        if (!linuxBll.ReadImei(ref imei, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.ReadImeiOK, 10);
                        if (!CalrebexCloudHelp.ReportImei(authInfo.orderCode, authInfo.cloudAuthReq.sn, imei, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.IMEIReportOK, 10);
                        System.Threading.Thread.Sleep(1000);
                        if (!CalrebexCloudHelp.ReportImeiCheck(authInfo.orderCode, authInfo.cloudAuthReq.sn, imei, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.CheckIMEIReportOK, 10);
                    }
                }

                var isWriteMasterMac = false;

                // masterMac starts empty and holds whatever ReadMasterMAC returns. That value is
                // passed to registration and later compared with the cloud MAC to decide whether a
                // write is needed.
                var masterMac = string.Empty;
                //读主MAC
                linuxBll.ReadMasterMAC(ref masterMac, out retMsg);
                SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 18);

                //W country_code
                if (authInfo.m_tokenInfo.result.instructions.Contains("country_code"))
                {
                    // The country code is written only when the instruction is present and the
                    // token also carries a non-empty countryCode. ReadCountryCode receives the
                    // expected value, so the read-back is checked against what was written.
                    if (!String.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                    {
                        if (!linuxBll.WriteCountCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 20);
                        //R country_code
                        if (!linuxBll.ReadCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                    }
                }

                //OEM_CONFIG
                if (authInfo.m_tokenInfo.result.instructions.Contains("firmware_config"))
                {
                    //download
                    if (!DownLoadConfigFile(authInfo, out string configFilePath, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    // The config downloaded here is handed to WriteOemFile by its local path,
                    // together with authInfo.json2binPath.
                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 30);
                    //cover
                    if (!linuxBll.WriteOemFile(configFilePath, authInfo.json2binPath, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 35);
                }

                //boot_pic
                if (authInfo.m_tokenInfo.result.instructions.Contains("boot_pic"))
                {
                    //下载在线开机图片
                    SendAuthProgress(AuthMsgCode.DownloadingBootPicture, 40);
                    // The boot picture is first downloaded to a local file, identified by the
                    // token id and bootPictureUrl. The resulting filePath is then what gets
                    // written to the device.
                    if (!linuxBll.DownLoadBootPicture(authInfo.m_tokenInfo.result.id, authInfo.m_tokenInfo.result.bootPictureUrl, out string filePath, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WritingBootPicture, 45);
                    // The log handler is detached for the whole of WriteBootPicture, so none of
                    // that transfer appears in progress or logData. It is reattached only if the
                    // write succeeds, and one marker line is added to logData in place of the
                    // traffic.
                    m_server.ServerLogEvent -= callback;
                    if (!linuxBll.WriteBootPicture(filePath, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    m_server.ServerLogEvent += callback;
                    logData += "writebootpictureSuccess+ \r\n";
                    SendAuthProgress(AuthMsgCode.WriteBootPictureOK, 50);
                }
                // The firmware key step runs only when EnterTestMode reported a non-empty
                // WriteFirmwareKey. The value written is the token's firmwareKey, and
                // ReadFirmwareKey checks the device's read-back against that same value.
                if (!String.IsNullOrEmpty(linuxInfo.WriteFirmwareKey))
                {
                    //写固件加密Key
                    if (!linuxBll.WriteFirmwareKey(authInfo.m_tokenInfo.result.firmwareKey, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WriteFirmKeyOK, 55);
                    //读固件加密Key
                    if (!linuxBll.ReadFirmwareKey(authInfo.m_tokenInfo.result.firmwareKey, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.ReadFirmKeyOK, 60);
                }

                #region 写电池信息、RemoteUpgradeInfo_A、DefaultLanguage
                // instructionsV2 is scanned in order. Each entry whose code matches one of the
                // three names below has its extConfig written and then verified by a read. Entries
                // with any other code are passed over by this loop.
                foreach (var item in authInfo.m_tokenInfo.result.instructionsV2)
                {
                    if (item.code == "tyabijcj5y")
                    {
                        // An empty extConfig stops the run before any write. The matching Empty
                        // code is sent as progress and also returned in retMsg with its
                        // description.
                        if (string.IsNullOrEmpty(item.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.BatteryInfoEmpty, 60);
                            ret = FunctionHelper.ReturnMessage(AuthMsgCode.BatteryInfoEmpty, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.BatteryInfoEmpty), false);
                            return ret;
                        }

                        // extConfig is sent unchanged to WriteBatteryInfo, and the same string is
                        // passed to ReadBatteryInfo as the expected read-back value.
                        if (!linuxBll.WriteBatteryInfo(item.extConfig, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.WriteBatteryInfoOK, 60);

                        if (!linuxBll.ReadBatteryInfo(item.extConfig, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.ReadBatteryInfoOK, 60);
                    }

                    if (item.code == "tyabi3amjj")//"tyabi3amjj"写远程升级
                    {
                        if (string.IsNullOrEmpty(item.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.UrlAndConfigEmpty, 60);
                            ret = FunctionHelper.ReturnMessage(AuthMsgCode.UrlAndConfigEmpty, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.UrlAndConfigEmpty), false);
                            return ret;
                        }

                        // The URL and config entry follows the same write-then-verify pattern,
                        // using the extConfig string both as the data written and as the expected
                        // read-back.
                        if (!linuxBll.WriteUrlAndConfigInfo(item.extConfig, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.WriteUrlAndConfigOk, 60);

                        if (!linuxBll.ReadUrlAndConfigInfo(item.extConfig, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.ReadUrlAndConfigOk, 60);
                    }

                    // 写入DefaultLanguage
                    if (item.code == "tyabiupvgd")
                    {
                        if (string.IsNullOrEmpty(item.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.DefaultLanguageEmpty, 60);
                            ret = FunctionHelper.ReturnMessage(AuthMsgCode.DefaultLanguageEmpty, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.DefaultLanguageEmpty), false);
                            return ret;
                        }

                        // extConfig is parsed as a JSON object, and only its languageType string
                        // is used. For example, {"languageType":"en"} yields "en", which is then
                        // written and read back.
                        var languageType = JsonConvert.DeserializeAnonymousType(item.extConfig, new { languageType = "" }).languageType;

                        if (!linuxBll.WriteDefaultLanguage(languageType, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        // WriteDefaultLanguageOk is reported only after both the write and the
                        // read-back check of the language succeed.
                        if (!linuxBll.ReadDefaultLanguage(languageType, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.WriteDefaultLanguageOk, 60);
                    }
                }
                #endregion

                // cloudRsp is filled by one of the two registration calls. It then supplies mac,
                // structMac, uuid, accessKey and pskKey to every later write and cloud call.
                CloudAuthRspModel cloudRsp = new CloudAuthRspModel();
                // Work orders register through Register, and token runs go through RegisterToken.
                // Both registration calls receive the master MAC read earlier from the device.
                if (isOrderAuth)
                {
                    #region 注册
                    //注册
                    if (!linuxBll.Register(authInfo, masterMac, ref cloudRsp, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    #endregion
                }
                else
                {
                    #region Token授权注册向云端
                    if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))//matter需要向cloud申请虚拟sn
                    {
                        // An sn already present in cloudAuthReq is kept. Only an empty sn triggers
                        // GetTokenSn, which stores the new value in authInfo.cloudAuthReq.sn so
                        // that RegisterToken and the later homekit calls use it.
                        if (string.IsNullOrEmpty(authInfo.cloudAuthReq.sn))
                        {
                            if (!CalrebexCloudHelp.GetTokenSn(authInfo.m_tokenInfo.result.id, ref authInfo.cloudAuthReq.sn, out retMsg))
                            {
                                ret = false;
                                return ret;
                            }
                        }
                    }

                    if (!linuxBll.RegisterToken(authInfo, masterMac, ref cloudRsp, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    #endregion
                }


                SendAuthProgress(AuthMsgCode.RegisterOK, 65);

                #region 写入主MAC
                // Used when the cloud returns a single MAC with no or an empty structMac list. The
                // module is written only if its current MAC differs, and it is then read back and
                // must equal the cloud value exactly.
                if (cloudRsp?.result?.structMac == null || cloudRsp.result.structMac.Count == 0)
                {
                    if (cloudRsp.result.mac != masterMac)
                    {
                        if (!linuxBll.WriteMasterMAC(cloudRsp.result.mac, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.WriteMasterMacOK, 66);

                        //读主Mac并比较
                        if (!linuxBll.ReadMasterMAC(ref masterMac, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        else
                        {
                            // When the read-back differs, the detail text uses the
                            // ReadInductiveFail_Mismatch description followed by the written and
                            // the read MAC values, while the reported code stays
                            // ReadMasterMacFail.
                            if (masterMac != cloudRsp.result.mac)
                            {
                                ret = ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_Mismatch) + ":写入的主MAC值是" + cloudRsp.result.mac + "，固件读取的主MAC值是" + masterMac);
                                return ret;
                            }
                            SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 68);
                        }
                    }
                }
                #endregion

                #region 多MAC注入

                // In the multi-MAC path, Find takes the first structMac entry flagged authMac "Y"
                // as the authorized MAC.
                if (cloudRsp?.result?.structMac != null && cloudRsp?.result?.structMac?.Count > 0)
                {
                    // 如果 常规MAC 与 带权限的结构体MAC中的Y的MAC 不一致，报错
                    var xInfo = cloudRsp.result.structMac.Find(cap => cap.authMac == "Y").mac;
                    // The Y entry's MAC must equal the plain mac field. For example, if mac is 11
                    // and the Y entry is 22, the run stops with AuthMacNotSelfconsistent before
                    // anything is written to the device.
                    if (cloudRsp.result.mac != xInfo)
                    {
                        ret = ReturnMessage(AuthMsgCode.AuthMacNotSelfconsistent, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthMacNotSelfconsistent) + "structMac是" + xInfo + "，常规MAC值是" + cloudRsp.result.mac);
                        return ret;
                    }

                    // The master MAC is then written and verified exactly as in the single-MAC
                    // branch, and only when it differs from the device's current value.
                    if (cloudRsp.result.mac != masterMac)
                    {
                        if (!linuxBll.WriteMasterMAC(cloudRsp.result.mac, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.WriteMasterMacOK, 66);

                        //读主Mac并比较
                        if (!linuxBll.ReadMasterMAC(ref masterMac, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        else
                        {
                            if (masterMac != cloudRsp.result.mac)
                            {
                                ret = ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_Mismatch) + ":写入的主MAC值是" + cloudRsp.result.mac + "，固件读取的主MAC值是" + masterMac);
                                return ret;
                            }
                            SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 68);
                        }
                    }

                    // RemoveAll edits cloudRsp's list in place. The remaining entries become slave
                    // MACs numbered from 1 in list order. For example, [Y:A, N:B, N:C] leaves [B,
                    // C], which are written as slave 1 = B and slave 2 = C.
                    cloudRsp.result.structMac.RemoveAll(cap => cap.authMac == "Y");//去掉授权的MAC
                    for (int i = 0; i < cloudRsp.result.structMac.Count; i++)
                    {
                        bool success_write = linuxBll.WriteSlaveMAC(i + 1, cloudRsp.result.structMac[i].mac, out retMsg);
                        if (!success_write)
                        {
                            ret = false;
                            return ret;
                        }
                    }

                    // Every slave MAC is written before any is read back. Each read is compared
                    // with the expected MAC at the same index, and the first failure ends the run.
                    for (int i = 0; i < cloudRsp.result.structMac.Count; i++)
                    {
                        bool success_read = linuxBll.ReadSlaveMACThenCheck(i + 1, cloudRsp.result.structMac[i].mac, out retMsg);
                        if (!success_read)
                        {
                            ret = false;
                            return ret;
                        }
                    }
                    SendAuthProgress(AuthMsgCode.WriteSlaveMacOK, 69);
                }


                #endregion


                //homekit
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    //判断homekit 支持类型是否匹配
                    if (linuxInfo.HomekitType != "1" && linuxInfo.HomekitType != "2")
                    {
                        // A token with homekit requires firmware HomekitType "1" or "2". Any other
                        // value, including an empty one, fails the run with the
                        // HomekitSupportNoMatch_Firm description.
                        ret = ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomekitSupportNoMatch_Firm));
                        return ret;
                    }


                    //get homekit from cloud
                    GetHomeKitDataRsp homekitCloudRsp = new GetHomeKitDataRsp();
                    // WriteHomekitAtoken fills writeHomekitAtokenReq with the request it sent.
                    // ReadHomekitAtokenAndCheck then compares the device's read-back against that
                    // request.
                    WriteHomekitAtokenReq writeHomekitAtokenReq = new WriteHomekitAtokenReq();

                    // Homekit data is fetched from the cloud by sn for work orders and by the
                    // registered uuid for token runs.
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref homekitCloudRsp, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                    }
                    else
                    {
                        if (!CalrebexCloudHelp.GetHomekitByUuid(cloudRsp.result.uuid, ref homekitCloudRsp, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 21);

                    //写入homekit atoken
                    if (!linuxBll.WriteHomekitAtoken(homekitCloudRsp, authInfo.cloudAuthReq.sn, ref writeHomekitAtokenReq, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WriteHomeKitOK, 22);

                    //读homekit auth info
                    if (!linuxBll.ReadHomekitAtokenAndCheck(writeHomekitAtokenReq, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 22);

                    //写入homekit params
                    if (linuxInfo.HomekitType == "2")
                    {
                        // Only HomekitType "2" firmware also receives the homekit parameter file.
                        // For type "1", the atoken write is the last device step.
                        if (!linuxBll.WriteHomekitFile(homekitCloudRsp, authInfo.cloudAuthReq.sn, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        SendAuthProgress(AuthMsgCode.WriteHomekitFileOK, 24);
                    }

                    //验证写入的homekit包
                    ReportHomekitDataUsedReq reportHomekitDataUsedReq = new ReportHomekitDataUsedReq()
                    {
                        sn = authInfo.cloudAuthReq.sn,
                        auuid = homekitCloudRsp.result.auuid,
                        atoken = homekitCloudRsp.result.atoken,
                    };
                    // The cloud is told that the auuid and atoken pair was used on this sn. Token
                    // runs add the registered uuid to the request and call CheckHomekitToken.
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.CheckHomekit(reportHomekitDataUsedReq, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                    }
                    else
                    {
                        reportHomekitDataUsedReq.uuid = cloudRsp.result.uuid;
                        if (!CalrebexCloudHelp.CheckHomekitToken(reportHomekitDataUsedReq, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.CheckHomeKitOK, 25);
                }
                else
                {
                    //判断homekit 不支持时，参数是否匹配
                    if (linuxInfo.HomekitType == "1" || linuxInfo.HomekitType == "2")
                    {
                        // This is the reverse mismatch: the firmware declares HomekitType "1" or
                        // "2" but the token lacks homekit. The run fails with
                        // HomekitSupportNoMatch_Token, so homekit support must agree on both
                        // sides.
                        ret = ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomekitSupportNoMatch_Token));
                        return ret;
                    }
                }

                //matter
                if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    //向cloud申请资源，需要带设备的publickey
                    PublicKeyRsp publicKeyRsp = new PublicKeyRsp();
                    // The device's matter public key is read first. It is sent with the token id
                    // and the registered uuid, and the cloud assigns a matter resource from them.
                    if (!linuxBll.GetMatterKeySL(SetCertificateTypeEnum.publicKeyMatter, ref publicKeyRsp, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.ReadPublicKeyOK, 70);
                    //获取资源
                    DeviceAuthResAssignRsp deviceAuthResAssignRsp = new DeviceAuthResAssignRsp();
                    DeviceAuthResAssignReq deviceAuthResAssignReq = new DeviceAuthResAssignReq();
                    deviceAuthResAssignReq.tokenId = authInfo.m_tokenInfo.result.id;
                    deviceAuthResAssignReq.uuid = cloudRsp.result.uuid;
                    if (!CalrebexCloudHelp.GetDeviceAuthResAssign(-1, deviceAuthResAssignReq, publicKeyRsp, ref deviceAuthResAssignRsp, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.GetResAssignOK, 72);

                    //写入证书
                    if (!linuxBll.WriteCertificate(SetCertificateTypeEnum.matterDacCrt, deviceAuthResAssignRsp?.result?.matter_resource.dacCrt, deviceAuthResAssignRsp.result.matter_resource.crc32DacCrt, out string reStr))
                    {
                        // WriteCertificate takes the certificate text and its crc32 from the
                        // assignment result. Its failure text comes back through the out string
                        // and is reported under WriteDACCrtFail.
                        ret = ReturnMessage(AuthMsgCode.WriteDACCrtFail, out retMsg, false, reStr);
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WriteDACCrtOK, 75);

                    // The PAI certificate is written the same way, and then the whole
                    // matter_resource object is written as its own item.
                    if (!linuxBll.WriteCertificate(SetCertificateTypeEnum.matterPaiCrt, deviceAuthResAssignRsp.result.matter_resource.paiCrt, deviceAuthResAssignRsp.result.matter_resource.crc32PaiCrt, out string reStrPAI))
                    {
                        ret = ReturnMessage(AuthMsgCode.WritePAICrtFail, out retMsg, false, reStrPAI);
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WritePAICrtOK, 79);

                    //写入资源
                    if (!linuxBll.WriteMatterResource(SetCertificateTypeEnum.matterResource, deviceAuthResAssignRsp?.result?.matter_resource, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WriteMatterResOK, 80);
                }

                // logEncrypt is true only across the write and read-back of the key material
                // below. The finally block clears it too, so a failure inside this span does not
                // leave it set.
                logEncrypt = true;
                //W Uuid
                //W AuthKey
                //W PID 
                //W IsProductionTest
                //W ApSSID
                //W ApPWD
                //W PskKey

                #region 写认证Key & UUID
                WriteConfigInfoReq writeConfigInfo = new WriteConfigInfoReq()
                {
                    AuthKey = cloudRsp.result.accessKey,
                    UUID = cloudRsp.result.uuid,
                    PID = authInfo.m_tokenInfo.result.productId,
                    IsProductionTest = authInfo.m_tokenInfo.result.test,
                    ApSSID = authInfo.m_tokenInfo.result.wifiHotspotName,
                    ApPWD = authInfo.m_tokenInfo.result.wifiPassword,
                    PskKey = cloudRsp.result.pskKey,
                };
                // All seven values go to the device in one WriteConfigInfo call. ReadConfigInfo
                // receives the same request to compare against and returns readConfigInfo, whose
                // UUID and PskKey feed KeyCheck and the final cloud check.
                if (!linuxBll.WriteConfigInfo(writeConfigInfo, out retMsg))
                {
                    ret = false;
                    return ret;
                }
                SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 82);
                //R All
                if (!linuxBll.ReadConfigInfo(writeConfigInfo, out ReadConfigInfoRsp readConfigInfo, out retMsg))
                {
                    ret = false;
                    return ret;
                }
                SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 85);
                #endregion

                logEncrypt = false;

                #region 写入OTA本地签名
                // Local OTA signing runs only when the firmware reported LocalAuthSign. The
                // device's size and hash output is sent to the cloud with the uuid and token id.
                if (linuxInfo.LocalAuthSign)
                {
                    //读取固件的大小和hash
                    if (!linuxBll.ReadLocalSignHash(out string retOutput, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignHashOK, 88);
                    //获取资源
                    DeviceAuthResAssignRsp deviceAuthResAssignRsp = new DeviceAuthResAssignRsp();
                    if (!CalrebexCloudHelp.GetDeviceLocalSignfAssign(cloudRsp.result.uuid, authInfo.m_tokenInfo.result.id, retOutput, ref deviceAuthResAssignRsp, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignResOK, 88);
                    // The returned local_certificate is serialized to JSON, and that JSON is
                    // written to the device with a CRC32 computed by FileToCRC32.GetCRC32 over the
                    // same string.
                    retOutput = JsonConvert.SerializeObject(deviceAuthResAssignRsp.result.local_certificate);
                    //写入授权数据
                    if (!linuxBll.WriteCertificate(SetCertificateTypeEnum.localAuthSignMessage, retOutput, FileToCRC32.GetCRC32(retOutput), out string retWrite))
                    {
                        ret = ReturnMessage(AuthMsgCode.WriteLocalSignResFail, out retMsg, false, retWrite);
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 88);
                    //触发固件进行校验（判空）
                    if (!linuxBll.ReadLocalSignResult(out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 88);
                }
                #endregion

                #region 写入psk

                // KeyCheck uses the UUID and PskKey read back from the device, not the values in
                // cloudRsp, so it checks what the firmware actually stored.
                if (linuxInfo.WritePskKey)
                {
                    if (!linuxBll.KeyCheck(readConfigInfo.UUID, readConfigInfo.PskKey, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.KeyCheckOK, 90);
                }
                #endregion

                // The final cloud confirmation is the only place successAmount is set. Every
                // earlier return leaves it at 0.
                if (isOrderAuth)
                {
                    //向cloud确认授权更改信息
                    if (!linuxBll.CloudCheck(masterMac, authInfo, readConfigInfo, out successAmount, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                }
                else
                {
                    //向cloud确认授权更改信息
                    if (!linuxBll.CloudCheckToken(masterMac, authInfo.cloudAuthReq, readConfigInfo, out successAmount, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                }
                //授权成功，把授权后的主mac和UUID返回
                authData.Mac = cloudRsp.result.mac;
                authData.Uuid = cloudRsp.result.uuid;
                SendAuthData(authData);
                SendAuthProgress(CommonMsgCode.AuthOK, 100);
                code = CommonMsgCode.AuthOK;
                return ret;
            }
            catch (Exception ex)
            {
                // An exception appends a line to logData with the port and system time, writes the
                // log, and returns false with code -1 and the exception message as detail.
                logData = logData + "[" + port.ToString() + ":" + AuthLogHelper.GetSystemTime() + "] 授权异常：" + ex.Message + "+ \r\n";
                AuthLogHelper.Write(logData);
                ret = ReturnMessage(-1, out retMsg, false, ex.Message);
                return ret;
            }
            finally
            {
                // Any final code other than AuthOK is reported through SendMessageProgress with
                // its description and detail. This includes the -1 default and the code set by
                // ReturnMessage in the catch block.
                if (retMsg != null)
                {
                    if (retMsg.Code != CommonMsgCode.AuthOK)
                    {
                        SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                    }
                }
                //断开串口
                m_server?.Stop();

                AuthLogHelper.Write(logData);
                logEncrypt = false;
            }
        }

        /// <summary>
        /// Re-verifies a device that was already authorized without writing anything to it. After
        /// the same input, instruction and connection setup as Auth, it reads the device state and
        /// ends with a second-check call to the cloud that sets successAmount.
        /// </summary>
        public override bool AuthSecondCheck(string hostName, int port, AuthInfoModel authInfo,
               out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = new AuthResultModel() { Code = -1 };
            int code = CommonMsgCode.StartSecondCheck;
            var keep = authInfo.m_tokenInfo.result.moduleModelChip;
            bool ret = true;
            string strErr;
            try
            {
                /*授权前准备阶段*/
                if (!InputCheck(hostName, port, authInfo, out code))
                {
                    ret = ReturnMessage(code, out retMsg);
                    return ret;
                }

                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code))
                    {
                        ret = ReturnMessage(code, out retMsg);
                        return ret;
                    }
                }

                if (!CheckInstructions(LinuxInstruction, authInfo.m_tokenInfo.result.instructions, out strErr))
                {
                    ret = ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, errMsg: strErr);
                    return ret;
                }
                var builder = HostPortConnect(hostName, port, authInfo.LocalHostName);
                m_server = builder.Build<LinuxComServer>();
                m_server.Start();
                // The log handler here is attached inline, because no step in this method needs to
                // detach it.
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    if (string.IsNullOrEmpty(authInfo.LocalHostName))
                        GetPortLog(ref logData, $"{hostName}:{port}", arg);
                    else
                        GetPortLog(ref logData, authInfo.LocalHostName ?? "", arg);
                };

                //授权
                LinuxAuthBll linuxBll = new LinuxAuthBll(m_server);

                //进入测试模式
                LinuxEnterTestModeRsp linuxInfo = new LinuxEnterTestModeRsp();
                if (!linuxBll.EnterTestMode(ref linuxInfo, authInfo.authConfig.LinuxConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    ret = false;
                    return ret;
                }
                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 10);

                // Unlike Auth, the country code is checked whenever the token carries one, whether
                // or not country_code appears among the instructions.
                if (!String.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    //R country_code
                    if (!linuxBll.ReadCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }

                //读认证KEY
                logEncrypt = true;
                // ReadConfigInfo is called without an expected request, since nothing was written
                // during this run. The UUID and PskKey it returns feed KeyCheck, the sn lookup and
                // the cloud check.
                if (!linuxBll.ReadConfigInfo(out ReadConfigInfoRsp readConfigInfo, out retMsg))
                {
                    ret = false;
                    return ret;
                }
                SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 45);
                logEncrypt = false;

                // The PSK check still depends on the WritePskKey flag from EnterTestMode, so test
                // mode must come before it.
                if (linuxInfo.WritePskKey)
                {
                    if (!linuxBll.KeyCheck(readConfigInfo.UUID, readConfigInfo.PskKey, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                    SendAuthProgress(AuthMsgCode.KeyCheckOK, 50);
                }

                //读主MAC
                string masterMac = "";
                // The master MAC is read from the device so it can be sent to the cloud second
                // check and published on success.
                if (!linuxBll.ReadMasterMAC(ref masterMac, out retMsg))
                {
                    ret = false;
                    return ret;
                }
                SendAuthProgress(AuthMsgCode.GetMacOK, 80);

                if (!isOrderAuth)//token授权
                {
                    // For matter tokens, the sn is looked up in the cloud by the UUID read from
                    // the device. It is stored in cloudAuthReq.sn before CloudSecondCheckToken
                    // receives that request.
                    if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))//从云端根据UUID获取SN
                    {
                        //二次验证向云端授权成功的信息
                        var tokenModel = new ElleLin.GetFFSTokenRsp();
                        if (!CalrebexCloudHelp.UuidGetSn_Token(readConfigInfo.UUID, ref tokenModel, out retMsg))
                        {
                            ret = false;
                            return ret;
                        }
                        authInfo.cloudAuthReq.sn = tokenModel.result.serialNumber;
                    }
                }


                if (isOrderAuth)
                {
                    //向cloud确认授权更改信息
                    if (!linuxBll.CloudSecondCheck(masterMac, authInfo, readConfigInfo, out successAmount, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                }
                else
                {
                    //向cloud确认授权更改信息
                    if (!linuxBll.CloudSecondCheckToken(masterMac, authInfo.cloudAuthReq, readConfigInfo, out successAmount, out retMsg))
                    {
                        ret = false;
                        return ret;
                    }
                }
                // Unlike Auth, the published MAC and UUID are the values read back from the
                // device.
                authData.Mac = masterMac;
                authData.Uuid = readConfigInfo.UUID;
                SendAuthData(authData);
                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);
                code = CommonMsgCode.SecondCheckOK;
                return ret;

            }
            catch (Exception ex)
            {
                // No exception line is added to logData here. The message goes only into retMsg,
                // and the finally block writes the log.
                ret = ReturnMessage(-1, out retMsg, false, ex.Message);
                return ret;
            }
            finally
            {
                if (retMsg != null)
                {
                    // Success is judged against SecondCheckOK here, so any other final code is
                    // reported as a message.
                    if (retMsg.Code != CommonMsgCode.SecondCheckOK)
                    {
                        SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                    }
                }
                m_server?.Stop();
                // logEncrypt is also cleared here, so a failure during the config read does not
                // leave it set.
                logEncrypt = false;
                AuthLogHelper.Write(logData);
            }
        }
    }
}
