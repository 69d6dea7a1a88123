/*
 * Runs a module through authorization over a serial port, and separately through a read-back
 * second check. Auth validates the input, checks the order with the cloud on order runs, matches
 * the token's instructions against WifiInstruction, opens a WiFiComServer and brings the module
 * into test mode. The test-mode flags and the token's instructions then decide which cloud fetches
 * and module writes run; each step reports a progress percentage, and the first failure ends the
 * run. After the writes the module is reset and re-enters test mode, and the written values are
 * read back, compared and confirmed with the cloud. AuthSecondCheck does only the opening and
 * read-back half. Both keep the server in m_server, append port traffic to the inherited logData,
 * and in finally stop the server and write the log unless the run succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.CloudModel;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// Overrides Auth and AuthSecondCheck of SerialPortAuthBase. Both overrides assign m_server at
    /// the start and stop it in their finally blocks, so one instance serves one run at a time.
    /// </summary>
    public class ThreadAuthBase : SerialPortAuthBase
    {
        /// <summary>
        /// 配置信息列表
        /// </summary>
        public List<string> WifiInstruction = new List<string>()
        {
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
        };

        /// <summary>
        /// Selects the order path or the token path. When true, the code calls CloudAuthCheck, the
        /// SN and IMEI reports, Register, GetHomekit by sn, CheckHomekit, CloudCheckWithChipId and
        /// SaveStackedBoardInfo. When false, it calls TokenRegister, GetHomekitByUuid,
        /// CheckHomekitToken, TokenCloudCheck and SaveStackedBoardInfo_Token.
        /// </summary>
        public bool isOrderAuth { get; set; }

        /// <summary>
        /// 串口通讯对象
        /// </summary>
        public WiFiComServer m_server { get; set; }

        /// <summary>
        /// A single instance is reused across runs. Only a successful Auth fills Mac and Uuid, just
        /// before handing it to SendAuthData.
        /// </summary>
        private AuthDataRsp authData = new AuthDataRsp();

        /// <summary>
        /// 模块授权
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        /// <param name="authInfo"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public override bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Both out values are set before the try. This lets every early return and the finally
            // block read retMsg, and its starting Code of -1 counts as a failure there until a
            // later step overwrites it.
            successAmount = 0;
            retMsg = new AuthResultModel { Code = -1 };
            // The finally block writes logData unless this holds AuthOK. The only assignment of
            // AuthOK is just before the final successful return; InputCheck and CloudAuthCheck
            // also overwrite this value through their out parameter.
            var writeLoggingcode = CommonMsgCode.AuthStart;
            try
            {
                // 模型芯片
                var modelChip = authInfo.m_tokenInfo.result.moduleModelChip;
                // Wi-Fi 热点名称
                var wifiHotspotName = authInfo.m_tokenInfo.result.wifiHotspotName;

                //输入参数检查
                if (!InputCheck(port, authInfo, out writeLoggingcode))
                {
                    // The code that InputCheck reports becomes both the result code and the
                    // logging code.
                    return ReturnMessage(writeLoggingcode, out retMsg);
                }

                // Only order runs ask the cloud to check the order before the module is touched.
                if (isOrderAuth)
                {
                    //云端Auth检查接口
                    if (!CloudAuthCheck(authInfo, out writeLoggingcode))
                    {
                        return ReturnMessage(writeLoggingcode, out retMsg);
                    }
                }


                //判断指令是否匹配
                string message;
                // This check runs before the serial port is opened, so a mismatch never reaches
                // the module. The text from CheckInstructions goes into the result detail.
                if (!CheckInstructions(WifiInstruction, authInfo.m_tokenInfo.result.instructions, out message))
                {
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, message);
                }


                // Opens the port through the base builder and starts the server. Every later
                // device step goes through this server.
                CommunicationServerBuilder builder = SerialPortConnect(port, baudRate);
                m_server = builder.Build<WiFiComServer>();//实例化串口对象
                this.m_server.Start();//打开串口
                // Each server log line is forwarded as progress and appended to logData through
                // GetPortLog. That accumulated text is what the finally block writes on failure.
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };

                // All module commands in this run go through this wrapper around the current
                // server.
                var bll = new WifiAuthBll(m_server);
                var enterTestModeResult = new EnterTestModeRsp();
                // If the caller supplies ExternInfo, its first element is used as an existing
                // test-mode result, and the first reset and SwitchTestMode are skipped. If that
                // element is of another type, the cast throws, and the catch turns this into code
                // -1.
                if (                                                                                           
                    authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0
                    )
                {
                    enterTestModeResult = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    // Resets the module and then switches it into test mode, using the retry
                    // counts and interval from authConfig. SwitchTestMode fills
                    // enterTestModeResult, and its flags (NeedWriteMac, IsChip,
                    // IsDeviceCertificate, SL, IsSupportLocalAuthAuthen, IsSupportCountryCodeV2)
                    // gate many later steps.
                    HardReset(modelChip);

                    if (!bll.SwitchTestMode(
                            ref enterTestModeResult,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval,
                            out retMsg))
                    {
                        return false;
                    }
                }

                // Only a NeedWriteMac of exactly 3 counts as true; for example 0, 1 or 2 give
                // false. The MAC section further down uses this value.
                var needWriteMac = enterTestModeResult.NeedWriteMac == 3;

                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);

                // These order-only reports run before any registration, and each is gated by its
                // own instruction name.
                if (isOrderAuth)
                {
                    //指令控制是否执行
                    if (authInfo.m_tokenInfo.result.instructions.Contains("order_report_sn"))
                    {
                        // Checks the SN report with orderCode and the request sn. On failure,
                        // retMsg already carries the cloud's result, so the method only returns
                        // false.
                        if (!CalrebexCloudHelp.ReportSnCheck(authInfo.orderCode, authInfo.cloudAuthReq.sn, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.CheckSNReportOK, 6);
                    }

                    if (authInfo.m_tokenInfo.result.instructions.Contains("report_imei"))
                    {
                        // Starts empty and is filled from the module by ReadImei. The value is
                        // then reported against the same order and sn.
                        var imei = "";
                        if (!bll.ReadImei(ref imei, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadImeiOK, 6);

                        if (!CalrebexCloudHelp.ReportImeiCheck(authInfo.orderCode, authInfo.cloudAuthReq.sn, imei, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.CheckIMEIReportOK, 7);
                    }
                }

                // A flag in authConfig, not a token instruction, decides whether the firmware
                // fingerprint is read. A failed read ends the run.
                if (authInfo.authConfig.WifiConfig.getFirmwareFinger)
                {
                    var fingerprint = new GetMasterFirmwareFingerRsp();
                    if (!bll.FirmwareFingerprint(authInfo.m_tokenInfo, ref fingerprint, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.FingerprintOK, 8);
                }

                // Stays empty unless the test-mode result reports IsChip. On the order path it is
                // passed to CloudCheckWithChipId near the end.
                var chip = string.Empty;
                if (enterTestModeResult.IsChip)
                {
                    var chipInfo = new EncryptChipInitRsp();
                    if (!bll.SetEncryptChip(ref chipInfo, out retMsg))
                    {
                        return false;
                    }
                    chip = chipInfo.selChipID;
                    SendAuthProgress(AuthMsgCode.EncryptChipOK, 10);
                }

                // This is an ordinal, case-sensitive match on upper-case "RTL", unlike the
                // case-insensitive matches in HardReset.
                if (modelChip.Contains("RTL"))
                {
                    // Find returns 0, the default for int, when no element matches. So the
                    // comparison is true only when capability 2 is present. For example, [1,2]
                    // enters this branch and [1,3] does not. A null list is excluded by the first
                    // test.
                    if (authInfo.m_tokenInfo.result.cloudCapabilityList != null && authInfo.m_tokenInfo.result.cloudCapabilityList.Any()
                                    && authInfo.m_tokenInfo.result.cloudCapabilityList.Find(p => p == 2) == 2)
                    {
                        // The cloud is queried by sn with printed set to "Y", limited to 50
                        // records from offset 0.
                        var queryPara = new QueryMacSNReqParas()
                        {
                            orderCode = authInfo.orderCode,
                            tokenId = authInfo.m_tokenInfo.result.id,
                            keyType = "sn",
                            key = authInfo.cloudAuthReq.sn,
                            printed = "Y",
                            offset = 0,
                            limit = 50
                        };
                        var queryRsp = new QueryMacSNRspParas();
                        // The sequence fetches the key record from the cloud, writes it with
                        // SetJDkey, reads it back with GetJDkey, and compares. Each step must
                        // succeed before the next.
                        if (!bll.JDRegister(queryPara, ref queryRsp, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.GetKeyOK, 15);

                        if (!bll.SetJDkey(queryRsp, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteJDKeyOK, 20);

                        var jdsecretKey = string.Empty;
                        if (!bll.GetJDkey(ref jdsecretKey, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadJDKeyOK, 22);

                        // The read-back key must equal the key of the first returned record
                        // exactly. Records past index 0 are ignored, and an empty datas throws
                        // when indexed, which the catch turns into code -1.
                        if (jdsecretKey != queryRsp.result.datas[0].jdSecretKey)
                        {
                            return ReturnMessage(AuthMsgCode.JDKeyCompareFail, out retMsg);
                        }

                        // Capability 2 is already known to be present, so a count of 1 means it is
                        // the only capability. The run then ends here as AuthOK, after an optional
                        // OEM write, without registering, writing a MAC or re-reading anything.
                        // This return does not set writeLoggingcode to AuthOK.
                        if (authInfo.m_tokenInfo.result.cloudCapabilityList.Count == 1)
                        {

                            //类型为授权用模块，不走后续流程，退出
                            if (authInfo.m_tokenInfo.result.supportFirmwareConfig)
                            {
                                //下载OEM文件
                                if (!DownLoadConfigFile(authInfo, out string oemFile, out retMsg))
                                {
                                    return false;
                                }
                                if (!bll.DownloadOEM(oemFile, out retMsg))
                                {
                                    return false;
                                }
                                SendAuthProgress(AuthMsgCode.DownConfFileOK, 40);


                                //下载参数文件

                                if (!bll.ParametricFileTransfer(oemFile, out retMsg))
                                {
                                    return false;
                                }
                                SendAuthProgress(AuthMsgCode.ParamFileTransferOK, 60);


                                //结束并检查文件
                                if (!bll.EndOrCheckFile(oemFile, out retMsg))
                                {
                                    return false;
                                }
                                SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 100);
                            }
                            return ReturnMessage(CommonMsgCode.AuthOK, out retMsg);
                        }

                    }
                }

                //获取mac street
                var macstreet = new GetMacAndMuidRsp();
                // Reads the module's current MAC and MUID. This value feeds registration and the
                // MAC decision below. It is overwritten by the second read after the reset.
                if (!bll.GetMacAndMuidThread(ref macstreet, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.ReadMacMuidOK, 25);

                //向云端注册 获得token
                var cloudAuthRsp = new CloudAuthRspModel();

                // Both registration paths fill cloudAuthRsp. Its result.uuid and result.mac are
                // used by almost every step after this one.
                if (isOrderAuth)
                {
                    //订单
                    if (!bll.Register(authInfo, macstreet, modelChip, ref cloudAuthRsp, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    //支持matter，但没有上传sn的，走授权也补充一份，避免出现否没走auth会没有需参数都写集成不成功
                    if (authInfo.m_tokenInfo.result.instructions.Contains("matter") && string.IsNullOrEmpty(authInfo.cloudAuthReq.sn))
                    {
                        // The sn is passed by ref into authInfo.cloudAuthReq.sn. The fetched value
                        // therefore stays in the caller's object and is used by the later homekit,
                        // telecom and stacked-board steps of this run.
                        if (!CalrebexCloudHelp.GetTokenSn(authInfo.m_tokenInfo.result.id, ref authInfo.cloudAuthReq.sn, out retMsg))
                        {
                            return false;
                        }
                    }
                    
                    //token授权
                    if (!bll.TokenRegister(authInfo, macstreet, modelChip, ref cloudAuthRsp, out retMsg))
                    {
                        return false;
                    }
                }

                // Reached only after one of the two registration paths has succeeded.
                SendAuthProgress(AuthMsgCode.RegisterOK, 30);

                //判断是否需下载证书，下载客户证书写入
                if (enterTestModeResult.IsDeviceCertificate)
                {
                    // The certificate is fetched by the registered uuid and the token id. It is
                    // written only when both the certificate text and the private key are
                    // non-empty.
                    var certificateRsp = new DeviceCertificateByUuidRsp();
                    if (!CalrebexCloudHelp.GetCertificateInfo(cloudAuthRsp.result.uuid, authInfo.m_tokenInfo.result.id, ref certificateRsp, out retMsg))
                    {
                        return false;
                    }

                    // An empty certificate or an empty private key stops the run with
                    // CerfOrKeyNull, before anything is written.
                    if (string.IsNullOrEmpty(certificateRsp.result.certificateContent) || string.IsNullOrEmpty(certificateRsp.result.privateKey))
                    {
                        return ReturnMessage(CommonMsgCode.CerfOrKeyNull, out retMsg);
                    }

                    SendAuthProgress(AuthMsgCode.WritingCer, 36);
                    // The certificate is written first and the private key second. Each write
                    // carries the CRC32 value the cloud returned for it.
                    if (!bll.WriteConfigPartition(WriteCertificateKeyEnum.Certificate, certificateRsp.result.certificateContent,
                        certificateRsp.result.crc32CertificateContent, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WritingKey, 38);
                    if (!bll.WriteConfigPartition(WriteCertificateKeyEnum.privateKey, certificateRsp.result.privateKey,
                        certificateRsp.result.crc32PrivateKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteCerKeyOK, 40);

                }


                //固件配置处理
                if (authInfo.m_tokenInfo.result.instructions.Contains("firmware_config"))
                {
                    //下载OEM文件
                    if (!DownLoadConfigFile(authInfo, out string oemFile, out retMsg))
                    {
                        return false;
                    }
                    // The same oemFile path goes through DownloadOEM, ParametricFileTransfer and
                    // EndOrCheckFile in that order. A failure at any step stops the run.
                    if (!bll.DownloadOEM(oemFile, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 46);


                    //下载参数文件

                    if (!bll.ParametricFileTransfer(oemFile, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ParamFileTransferOK, 48);


                    //结束并检查文件
                    if (!bll.EndOrCheckFile(oemFile, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 50);
                }

                //homekit配置
                var homekitinfo = new GetHomeKitDataRsp();
                // Declared outside the homekit block so that the read-back after the reset can
                // compare against the same values. When homekit is not among the instructions, it
                // stays default and unused.
                var homekitWriteReq = new SetHomekitAtokenReq();
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    // The order path looks the HomeKit data up by sn; the token path looks it up
                    // by the uuid just registered.
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref homekitinfo, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!CalrebexCloudHelp.GetHomekitByUuid(cloudAuthRsp.result.uuid, ref homekitinfo, out retMsg))
                        {
                            return false;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 52);

                    // Every HomeKit field comes from the cloud response except Sn, which comes
                    // from the request.
                    homekitWriteReq = new SetHomekitAtokenReq
                    {
                        AccessoryName = homekitinfo.result.accessoryName,
                        Manufacture = homekitinfo.result.manufacture,
                        Model = homekitinfo.result.model,
                        Sn = authInfo.cloudAuthReq.sn,
                        Auuid = homekitinfo.result.auuid,
                        Atoken = homekitinfo.result.atoken,
                        SetupCode = homekitinfo.result.setupCode,
                        SetupId = homekitinfo.result.setupId,
                        SetupSalt = homekitinfo.result.setupSalt,
                        SetupVerify = homekitinfo.result.setupVerify,
                        ProductData = homekitinfo.result.productData
                    };
                    SendAuthProgress(AuthMsgCode.WritingHomeKit, 54);

                    // The request is written in one call, and later the same object is handed to
                    // ReadHomekit.
                    if (!bll.HomekitDataWrite(homekitWriteReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteHomeKitOK, 55);

                }

                //非感应配网
                var hilightCrc = string.Empty;
                // Kept outside the block so that GetInductive after the reset can receive the same
                // cloud data.
                var nosensinfo = new GetNonInductiveInfoRsp();
                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    // The data is fetched by orderCode and sn even on the token path, because the
                    // call takes authInfo.orderCode as it stands.
                    if (!bll.GetInductiveInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref nosensinfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetInductiveOK, 63);

                
                    // Writes the fetched data to the module. Both progress calls here report 63.
                    if (!bll.SetInductive(nosensinfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteInductiveOK, 63);

                }

                //写入授权MAC
                bool mactow = false;
                // Without structMac, mactow is true when the cloud returned a MAC. If both mactow
                // and needWriteMac are true, the MAC is written. If exactly one is true, the run
                // fails with FirmNeedMacCloudNot (module needs a MAC) or FirmNotNeedMacCloudHas
                // (cloud sent one). If neither is true, the section is skipped. Example:
                // NeedWriteMac 3 with an empty mac fails with FirmNeedMacCloudNot.
                if (cloudAuthRsp?.result?.structMac == null)
                {
                    //云端返回不是多mac,和mac不同，不需注入
                    mactow = !string.IsNullOrEmpty(cloudAuthRsp.result.mac);
                    if (mactow && needWriteMac)
                    {
                        if (!bll.SetThreadMac(cloudAuthRsp.result.mac, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteMacOK, 30);
                    }
                    else if (needWriteMac || mactow)
                    {
                        //固件获取到符合为需要写入mac，而云端未返回
                        if (needWriteMac)
                        {
                            return ReturnMessage(AuthMsgCode.FirmNeedMacCloudNot, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmNeedMacCloudNot) ?? "");
                        }
                        return ReturnMessage(AuthMsgCode.FirmNotNeedMacCloudHas, out retMsg,false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmNotNeedMacCloudHas) ?? "");
                    }
                }
                else
                {
                    //云端返回多mac,和mac写入以云端为准，主车需要写入多授权mac
                    mactow = cloudAuthRsp?.result?.structMac != null && cloudAuthRsp?.result?.structMac?.Count > 0;
                    // With structMac present, mactow requires at least one entry. The entry marked
                    // authMac "Y" must equal result.mac, otherwise both values go into the failure
                    // detail. When they match, the MAC is written only if it differs from the
                    // module's current MAC. Example: entries {A,"N"} and {B,"Y"}, result.mac B and
                    // module mac C, so B is written.
                    if (mactow && needWriteMac)
                    {
                        // Find returns the first entry whose authMac is exactly "Y". If no entry
                        // matches, Find gives null, reading .mac throws, and the catch turns this
                        // into code -1.
                        var cloudauthmac = cloudAuthRsp.result.structMac.Find(cap => cap.authMac == "Y").mac;
                        if (cloudAuthRsp.result.mac != cloudauthmac)
                        {
                            return ReturnMessage(AuthMsgCode.AuthMacNotSelfconsistent, out retMsg,false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthMacNotSelfconsistent) + "structMac是"+ cloudauthmac + "，常规MAC值是" + cloudAuthRsp.result.mac);
                        }
                        else if (cloudAuthRsp.result.mac != macstreet.Mac)
                        {
                            if (!bll.SetThreadMac(cloudAuthRsp.result.mac, out retMsg))
                            {
                                return false;
                            }
                            SendAuthProgress(AuthMsgCode.WriteMacOK, 30);
                        }
                    }
                    else if (needWriteMac || mactow)
                    {
                        //固件获取到符合为需要写入mac，而云端未返回
                        if (needWriteMac)
                        {
                            return ReturnMessage(AuthMsgCode.FirmNeedMacCloudNot, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmNeedMacCloudNot) ?? "");
                        }
                        return ReturnMessage(AuthMsgCode.FirmNotNeedMacCloudHas, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmNotNeedMacCloudHas) ?? "");
                    }
                }



                //写入电信配置文件
                var teleInfo = new TelecomResinfoRsp();
                var resinfo = new TelecomResinfoRsp();
                // The telecom resource is fetched by sn, and only its TelecomInfo part is written
                // to the module.
                if (authInfo.m_tokenInfo.result.instructions.Contains("telecom_direct_connect"))
                {
                    if (!Helper.CalrebexCloudHelp.GetTelecomResInfo(authInfo.cloudAuthReq.sn, ref resinfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetTelecomOK, 65);

                    if (!bll.SetTelecomRes(resinfo.result.TelecomInfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteTelecomOK, 66);
                }

                //写入配置区配置
                if (enterTestModeResult.SL != -1)
                {
                    // Any SL other than -1 gets a first configuration write here, without a PSK.
                    // The full write with the PSK from the resource assignment follows further
                    // down.
                    if (!bll.SetConfig(authInfo.m_tokenInfo, cloudAuthRsp, enterTestModeResult, wifiHotspotName, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 67);
                }

                //写入证书队列

                var pRsp = new PublicKeyRsp();
                // Only an SL above 1 reads the mTLS public key. For other SL values pRsp stays as
                // constructed and is still passed to the assignment request.
                if (enterTestModeResult.SL > 1)
                {
                    if (!bll.GetMatterKeySL(SetCertificateTypeEnum.publicKeyMtls, ref pRsp, out retMsg)){
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadPublicKeyOK, 67);
                }


                // Declared outside the SL test so that the later SetConfig and KeyCheck calls can
                // read its PSK. When SL is -1 no request is made, and those calls read the PSK
                // through ?. chains.
                var assignRsp = new DeviceAuthResAssignRsp();
                if (enterTestModeResult.SL != -1)
                {
                    var assignReq = new DeviceAuthResAssignReq();
                    assignReq.tokenId = authInfo.m_tokenInfo.result.id;
                    assignReq.uuid = cloudAuthRsp.result.uuid;
                    // Requests resources for this SL, uuid and token, sending the public key read
                    // above.
                    if (!CalrebexCloudHelp.GetDeviceAuthResAssign(enterTestModeResult.SL, assignReq, pRsp, ref assignRsp, out retMsg))
                    {
                        return false;
                    }

                    // An SL above 1 needs a device certificate in the response; without one the
                    // run fails with GetResAssignFail and the ResRetNull description.
                    if(enterTestModeResult.SL > 1 && string.IsNullOrEmpty(assignRsp.result?.device_certificate.deviceCrt))
                    {
                        return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ResRetNull));
                    }

                    // These checks run only when register_center is present, and each SL needs its
                    // own fields. SL 0 needs code and url0. SL 1, 2 and 3 need ca together with
                    // url1, url2 or url3 in that order. Example: SL 2 with ca set but url2 empty
                    // fails with GetResAssignFail and the CaRetNull text. Other SL values pass
                    // unchecked.
                    if(assignRsp.result.register_center is not null)
                    {
                        if(enterTestModeResult.SL == 0 && (string.IsNullOrEmpty(assignRsp.result?.register_center?.code) || string.IsNullOrEmpty(assignRsp.result.register_center.url0)))
                        {
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                        }
                        else if(enterTestModeResult.SL == 1 && (string.IsNullOrEmpty(assignRsp.result.register_center.ca) || string.IsNullOrEmpty(assignRsp.result.register_center.url1)))
                        {
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                        }
                        else if (enterTestModeResult.SL == 2 && (string.IsNullOrEmpty(assignRsp.result.register_center.ca) || string.IsNullOrEmpty(assignRsp.result.register_center.url2)))
                        {
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg,false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                        }
                        else if (enterTestModeResult.SL == 3 && (string.IsNullOrEmpty(assignRsp.result.register_center.ca) || string.IsNullOrEmpty(assignRsp.result.register_center.url3)))
                        {
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                        }
                    }

                    SendAuthProgress(AuthMsgCode.GetResAssignOK, 68);
                }
                
                // On failure, the message returned by WriteCertificate becomes the detail under
                // WriteResAssignFail.
                if (enterTestModeResult.SL > 1)
                {
                    if (!bll.WriteCertificate(SetCertificateTypeEnum.mtlsCrt, assignRsp?.result?.device_certificate.deviceCrt,
                        assignRsp.result.device_certificate.crc32DeviceCrt, out message))
                    {
                        return ReturnMessage(AuthMsgCode.WriteResAssignFail, out retMsg, false, message);
                    }
                    SendAuthProgress(AuthMsgCode.WriteResAssignOK, 69);
                }

                // The register center is written only when the assignment returned one. This
                // repeats the SL test because the block above may have been skipped.
                if (enterTestModeResult.SL != -1 && assignRsp.result.register_center is not null)
                {
                    if (!bll.WriteDeviceCentre(SetCertificateTypeEnum.registerCenterMf, assignRsp?.result?.register_center,out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteRegisterCenterOK, 70);
                    
                }


                // Kept outside the block so that ReadDistributeNetPin after the reset receives the
                // same value.
                var distributenetpin = string.Empty;
                if (authInfo.m_tokenInfo.result.instructions.Contains("pin_hotspot"))
                {
                    var pin = "";
                    // GetNetPin returns two values. distributenetpin is written to the module. pin
                    // replaces wifiHotspotName, so the earlier SetConfig used the token's hotspot
                    // name, while the full SetConfig below uses the pin.
                    if (!CalrebexCloudHelp.GetNetPin(authInfo.m_tokenInfo.result.id, cloudAuthRsp.result.uuid, "pin_hotspot", ref distributenetpin, ref pin, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.GetCloudPinOK, 76);
                    

                    //写入配网PIN码
                    if (!bll.WriteDistributeNetPin(distributenetpin, out retMsg))
                    {
                        return false;
                    }
                    wifiHotspotName = pin;
                    SendAuthProgress(AuthMsgCode.WriteCloudPinOK, 76);

                }

                //写入授权信息
                logEncrypt = true;
                // logEncrypt is raised just before this write and lowered after it succeeds. If
                // the write fails, the flag stays raised until the finally block clears it and
                // writes the log. This call also passes the PSK from the resource assignment,
                // which may be null.
                if (!bll.SetConfig(authInfo.m_tokenInfo, cloudAuthRsp, enterTestModeResult, wifiHotspotName, out retMsg, assignRsp?.result?.psk?.pskKey))
                {
                    return false;
                }

                SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 76);
                logEncrypt = false;

                //需要注入matter key
                if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    // The Matter steps run in a fixed order. The module's Matter public key is
                    // read, the cloud assigns resources for it, and then the DAC certificate, the
                    // PAI certificate and the Matter resource are written.
                    var pmRsp = new PublicKeyRsp();
                    if (!bll.GetMatterKeySL(SetCertificateTypeEnum.publicKeyMatter, ref pmRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadPublicKeyOK, 77);
                    var assignmatterRsp = new DeviceAuthResAssignRsp();
                    var assignmatterReq = new DeviceAuthResAssignReq();
                    assignmatterReq.tokenId = authInfo.m_tokenInfo.result.id;
                    assignmatterReq.uuid = cloudAuthRsp.result.uuid;
                    if (!CalrebexCloudHelp.GetDeviceAuthResAssign(enterTestModeResult.SL, assignmatterReq, pmRsp, ref assignmatterRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetResAssignOK, 77);



                    // Each certificate is written with the CRC32 value from the assignment. A
                    // failure reports WriteDACCrtFail or WritePAICrtFail with the module's message
                    // as detail.
                    if (!bll.WriteCertificate(SetCertificateTypeEnum.matterDacCrt, assignmatterRsp?.result?.matter_resource.dacCrt, assignmatterRsp.result.matter_resource.crc32DacCrt, out string dacmessage))
                    {
                        return ReturnMessage(AuthMsgCode.WriteDACCrtFail, out retMsg, false, dacmessage);
                    }
                    SendAuthProgress(AuthMsgCode.WriteDACCrtOK, 78);

                    if (!bll.WriteCertificate(SetCertificateTypeEnum.matterPaiCrt, assignmatterRsp.result.matter_resource.paiCrt, assignmatterRsp.result.matter_resource.crc32PaiCrt, out string paimessage))
                    {
                        return ReturnMessage(AuthMsgCode.WritePAICrtFail, out retMsg, false, paimessage);
                    }
                    SendAuthProgress(AuthMsgCode.WritePAICrtOK, 79);

                    if (!bll.WriteMatterResource(SetCertificateTypeEnum.matterResource, assignmatterRsp?.result?.matter_resource, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteMatterResOK, 79);
                }


                //写入本地授权
                if (enterTestModeResult.IsSupportLocalAuthAuthen)
                {
                    // Local authentication works in stages. The sign hash is read from the module,
                    // the cloud returns a local certificate for that hash, uuid and token, and the
                    // certificate is written back.
                    if (!bll.ReadLocalSignHash(out string localsignhash, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignHashOK, 79);

                    var pmRsp = new DeviceAuthResAssignRsp();
                    if (!CalrebexCloudHelp.GetDeviceLocalSignfAssign(cloudAuthRsp.result.uuid, authInfo.m_tokenInfo.result.id,localsignhash, ref pmRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignResOK, 79);

                    // The local certificate object is serialized with Newtonsoft.Json, and the
                    // CRC32 is computed over that exact JSON text, so the module receives both the
                    // text and its checksum.
                    var json = JsonConvert.SerializeObject(pmRsp.result.local_certificate);

                    if (!bll.WriteLocalSign(json, FileToCRC32.GetCRC32(json), out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 80);
                }

                //写入国家码
                var setCountryCode = new SetCountryCodeReq
                {
                    Country = authInfo.m_tokenInfo.result.countryCode
                };

                // Filled by SetCountryCodeV2 and later passed to GetCountryCodeV2. When no country
                // code is set it stays empty, and the read-back is skipped by the Count test.
                var ret = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    // When the token has a country code, the module must report
                    // IsSupportCountryCodeV2. Otherwise the run fails with WriteCountryCodeFail
                    // and the NoSupportChannelWrite text. An empty code skips this step entirely.
                    if (!enterTestModeResult.IsSupportCountryCodeV2)
                    {
                        return ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg,false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.NoSupportChannelWrite));
                    }
                    else
                    {
                        if (!bll.SetCountryCodeV2(authInfo.m_tokenInfo, ref ret, out retMsg))
                        {
                            return false;
                        }
                    }
                    SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 81);
                }
                // This reset runs even when ExternInfo supplied the first test-mode result. The
                // module restarts so the read-backs see what it kept.
                HardReset(modelChip);

                // enterTestModeResult is overwritten here, so KeyCheck and the cloud checks below
                // use the flags reported after the restart.
                if (!bll.SwitchTestMode(
                       ref enterTestModeResult,
                       authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes,
                       authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes,
                       authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval,
                       out retMsg))
                {
                    return false;
                }

                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 82);
                logEncrypt = true;

                // The configuration is read for the token's productId, with logEncrypt raised for
                // the duration of the read.
                var configinfoRsp = new ConfigInfoReqAndRsp();//读取配置区
                if (!bll.GetConfig(ref configinfoRsp, authInfo.m_tokenInfo.result.productId, out retMsg))
                {
                    return false;
                }


                SendAuthProgress(AuthMsgCode.ReadConfigOK, 85);
                logEncrypt = false;

                // Reads back only when SetCountryCodeV2 put entries into ret.
                if (ret?.Count > 0)
                {
                    if (!bll.GetCountryCodeV2(ret, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 86);
                }

                if (authInfo.m_tokenInfo.result.instructions.Contains("pin_hotspot"))
                {
                    // Given the pin value written earlier, for the module-side read.
                    if (!bll.ReadDistributeNetPin(distributenetpin, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCloudPinOK, 86);
                }



                //非感应配网
                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    // Given the same data that SetInductive wrote.
                    if (!bll.GetInductive(nosensinfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadInductiveOK, 88);
                }


                //homekit配置
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    // Given the same request object that HomekitDataWrite wrote.
                    if (!bll.ReadHomekit(homekitWriteReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 90);


                    // The report carries sn and auuid. The token path adds the registered uuid and
                    // uses CheckHomekitToken; the order path uses CheckHomekit.
                    var reportreq = new ReportHomekitDataUsedReq
                    {
                        sn = authInfo.cloudAuthReq.sn,
                        auuid = homekitinfo.result.auuid
                    };
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.CheckHomekit(reportreq, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        reportreq.uuid = cloudAuthRsp.result.uuid;
                        if (!CalrebexCloudHelp.CheckHomekitToken(reportreq, out retMsg))
                        {
                            return false;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.CheckHomeKitOK, 92);
                }


                //读取MAC比较
                if (!bll.GetMacAndMuidThread(ref macstreet, out retMsg))
                {
                    return false;
                }

                // Case-insensitive comparison. A response without a MAC has nothing to compare,
                // so the comparison is skipped.
                if (!string.IsNullOrEmpty(cloudAuthRsp.result.mac) && cloudAuthRsp.result.mac.ToLower() != macstreet.Mac.ToLower())
                {
                    // The detail lists the cloud MAC and the module MAC for the MacCheckFail
                    // result.
                    string ex = "对比Mac失败：云端返回Mac为：" + cloudAuthRsp.result.mac + "模块Mac为：" + macstreet.Mac;
                    return ReturnMessage(AuthMsgCode.MacCheckFail, out retMsg, false, ex);
                }
                SendAuthProgress(AuthMsgCode.ReadMacMuidOK, 96);


                //本地授权
                if (enterTestModeResult.IsSupportLocalAuthAuthen)
                {
                    // The local-sign result is read only when the post-restart test-mode result
                    // still reports support for it.
                    if (!bll.ReadLoaclSignResult(out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignResultOK, 96);
                }

                // Receives the fresh test-mode result, the configuration read after the restart,
                // the fresh MAC and the assigned PSK, which may be null.
                if (!bll.KeyCheck(enterTestModeResult, authInfo.m_tokenInfo.result.productionId,
                        configinfoRsp, macstreet, out retMsg, assignRsp?.result?.psk?.pskKey))
                {
                    return false;
                }

                SendAuthProgress(AuthMsgCode.KeyCheckOK, 98);

                //云端SecondCheck
                if (isOrderAuth)
                {
                    // On the order path the chip id from the encrypt-chip step, empty when IsChip
                    // was false, goes to the cloud check. The successAmount this method returns
                    // comes from whichever check runs here.
                    if (!bll.CloudCheckWithChipId(enterTestModeResult, configinfoRsp, macstreet,
                        authInfo, chip, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!bll.TokenCloudCheck(enterTestModeResult, configinfoRsp, macstreet,
                        authInfo, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }


                //叠板mac 缓存
                if (authInfo.LaminatedBoardsEnable)
                {
                    // The stacked-board cache is keyed by the run id as a string. The order path
                    // also stores the sn with the MAC.
                    if (isOrderAuth)
                    {
                        FunctionHelper.SaveStackedBoardInfo(authInfo.runId.ToString(), authInfo.cloudAuthReq.sn, cloudAuthRsp.result.mac);
                    }
                    else
                    {
                        FunctionHelper.SaveStackedBoardInfo_Token(authInfo.runId.ToString(), cloudAuthRsp.result.mac);
                    }
                }

                //生产追溯数据（UUID+MAC）
                authData.Mac = cloudAuthRsp.result.mac;
                // authData is an instance field, so it carries the MAC and uuid of the latest
                // successful run.
                authData.Uuid = cloudAuthRsp.result.uuid;
                SendAuthData(authData);

                SendAuthProgress(CommonMsgCode.AuthOK, 100);
                // This is the only assignment of AuthOK to writeLoggingcode. It keeps the finally
                // block from writing the log on a full success.
                writeLoggingcode = CommonMsgCode.AuthOK;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including a null reference in a cloud or module response, becomes
                // code -1 with the exception message as detail.
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // A failed result is sent as a message with its code description. The server is
                // always stopped, and the log is written with logEncrypt cleared unless
                // writeLoggingcode reached AuthOK.
                if (retMsg != null && retMsg.Code != (int)CommonMsgCode.AuthOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                // m_server is still null if the run ended before the server was built, so the call
                // is conditional.
                m_server?.Stop();
                if(writeLoggingcode != CommonMsgCode.AuthOK)
                {
                    logEncrypt = false;
                    AuthLogHelper.Write(logData);
                }
            }
        }

        /// <summary>
        /// 模块二次检测
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        /// <param name="authInfo"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public override bool AuthSecondCheck(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Same opening as Auth: input check, order check on order runs, server start and test
            // mode. No instruction match is performed here, and unlike Auth this method calls none
            // of the bll Set or Write methods. It compares what the module holds with cloud data.
            successAmount = 0;
            retMsg = new AuthResultModel { Code = -1 };
            var modelChip = authInfo.m_tokenInfo.result.moduleModelChip;
            // The finally block writes the log unless this holds SecondCheckOK; InputCheck and
            // CloudAuthCheck overwrite it through their out parameter.
            var writeLoggingcode = CommonMsgCode.StartSecondCheck;

            try
            {
                //输入参数检查
                if (!InputCheck(port, authInfo, out writeLoggingcode))
                {
                    return ReturnMessage(writeLoggingcode, out retMsg);
                }

                if (isOrderAuth)
                {
                    //云端Auth检查接口
                    if (!CloudAuthCheck(authInfo, out writeLoggingcode))
                    {
                        return ReturnMessage(writeLoggingcode, out retMsg);
                    }
                }

                // Same serial setup and log forwarding as in Auth.
                CommunicationServerBuilder builder = SerialPortConnect(port, baudRate);
                m_server = builder.Build<WiFiComServer>();//实例化串口对象
                this.m_server.Start();//打开串口
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };

                var bll = new WifiAuthBll(m_server);

                // As in Auth, a supplied ExternInfo result replaces the reset and SwitchTestMode.
                // Here no second reset follows.
                var enterTestModeResult = new EnterTestModeRsp();
                if (
                                  authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0
                                  )
                {
                    enterTestModeResult = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    HardReset(modelChip);
                    if (!bll.SwitchTestMode(
                            ref enterTestModeResult,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes,
                            authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval,
                            out retMsg))
                    {
                        return false;
                    }
                }
                

                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);

                // The config flag decides the fingerprint read. Only its success matters for the
                // run.
                if (authInfo.authConfig.WifiConfig.getFirmwareFinger)
                {
                    var fingerprint = new GetMasterFirmwareFingerRsp();
                    if (!bll.FirmwareFingerprint(authInfo.m_tokenInfo, ref fingerprint, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.FingerprintOK, 15);
                }


                //读取国家码
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    // Without a write step, the expected country code is passed straight to
                    // GetCountryCode for comparison.
                    if (!bll.GetCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }


                // Same case-sensitive "RTL" test and capability-2 check as in Auth. Here the key
                // is only fetched and read back, never written.
                if (modelChip.Contains("RTL"))
                {
                    if (authInfo.m_tokenInfo.result.cloudCapabilityList != null && authInfo.m_tokenInfo.result.cloudCapabilityList.Any()
                        && authInfo.m_tokenInfo.result.cloudCapabilityList.Find(p => p == 2) == 2)
                    {
                        var queryPara = new QueryMacSNReqParas()
                        {
                            orderCode = authInfo.orderCode,
                            tokenId = authInfo.m_tokenInfo.result.id,
                            keyType = "sn",
                            key = authInfo.cloudAuthReq.sn,
                            printed = "Y",
                            offset = 0,
                            limit = 50
                        };
                        var queryRsp = new QueryMacSNRspParas();
                        if (!bll.JDRegister(queryPara, ref queryRsp, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.GetKeyOK, 22);

                        var jdsecretKey = string.Empty;
                        if (!bll.GetJDkey(ref jdsecretKey, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadJDKeyOK, 25);

                        // Uses the first returned record only, as in Auth.
                        if (jdsecretKey != queryRsp.result.datas[0].jdSecretKey)
                        {
                            return ReturnMessage(AuthMsgCode.JDKeyCompareFail, out retMsg);
                        }

                        // When capability 2 is the only capability, the run ends here.
                        // ReturnMessage receives AuthOK rather than SecondCheckOK, the code the
                        // finally block tests for.
                        if (authInfo.m_tokenInfo.result.cloudCapabilityList.Count == 1)
                        {
                            //类型为授权，二次校验用模块，不走后续流程，退出
                            return ReturnMessage(CommonMsgCode.AuthOK, out retMsg);
                        }

                    }
                }

                //获取mac street
                var macstreet = new GetMacAndMuidRsp();
                // Reads the module's MAC and MUID, which feed KeyCheck and the cloud second check.
                if (!bll.GetMacAndMuidThread(ref macstreet, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.ReadMacMuidOK, 30);


                // logEncrypt is raised only while the configuration is read and is cleared again
                // after a successful read.
                logEncrypt = true;
                //读取判断授权信息 uuid有无，key是否正确,pin码是否一致
                var configinfoRsp = new ConfigInfoReqAndRsp();

                // The uuid read here is used for the HomeKit lookup on the token path and for the
                // sn lookup below.
                if (!bll.GetConfig(ref configinfoRsp, authInfo.m_tokenInfo.result.productId, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.ReadConfigOK, 40);
                logEncrypt = false;



                //读取homekitekey
                var homekitinfo = new GetHomeKitDataRsp();
                // HomeKit data comes from the cloud by sn (order) or by the uuid read from the
                // module (token). The request object is rebuilt from it and handed to ReadHomekit
                // for the module-side read.
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref homekitinfo, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!CalrebexCloudHelp.GetHomekitByUuid(configinfoRsp.Uuid, ref homekitinfo, out retMsg))
                        {
                            return false;
                        }
                    }
                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 42);

                    var hk = homekitinfo.result;
                    var homekitWriteReq = new SetHomekitAtokenReq { AccessoryName = hk.accessoryName, Manufacture = hk.manufacture, Model = hk.model, Sn = authInfo.cloudAuthReq.sn, Auuid = hk.auuid, Atoken = hk.atoken,
                        SetupCode = hk.setupCode, SetupId = hk.setupId, SetupSalt = hk.setupSalt, SetupVerify = hk.setupVerify, ProductData = hk.productData };
                    if (!bll.ReadHomekit(homekitWriteReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 45);
                }


                //非感应配网
                var nosensinfo = new GetNonInductiveInfoRsp();
                // Fetches the non-inductive data and hands it to GetInductive, writing nothing.
                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    if (!bll.GetInductiveInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref nosensinfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetInductiveOK, 52); 

                    if (!bll.GetInductive(nosensinfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadInductiveOK, 55);

                }


                // An empty PSK is passed here, while Auth passes the PSK from its resource
                // assignment.
                if (!bll.KeyCheck(enterTestModeResult, authInfo.m_tokenInfo.result.productionId,
                        configinfoRsp, macstreet, out retMsg,""))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.KeyCheckOK, 60);

                //udid
                if (!isOrderAuth && authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    // On token runs with matter, the sn in authInfo is replaced by the
                    // serialNumber the cloud returns for the module's uuid. The change stays in
                    // the caller's object and reaches TokenCloudSecondCheck.
                    var getSnRsp = new GetFFSTokenRsp();
                    if (!CalrebexCloudHelp.UuidGetSn_Token(configinfoRsp.Uuid, ref getSnRsp, out retMsg))
                    {
                        return false;
                    }
                    authInfo.cloudAuthReq.sn = getSnRsp.result.serialNumber;
                }


                //云端SecondCheck
                if (isOrderAuth)
                {
                    // An empty chip id is passed, since this method has no encrypt-chip step.
                    if (!bll.CloudSecondCheckWithChipId(enterTestModeResult, configinfoRsp, macstreet, authInfo, "", out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!bll.TokenCloudSecondCheck(enterTestModeResult, configinfoRsp, macstreet, authInfo, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }


                
                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);
                // The only assignment of SecondCheckOK, which keeps the finally block from writing
                // the log on success.
                writeLoggingcode = CommonMsgCode.SecondCheckOK;
                return true;
            }
            catch (Exception ex)
            {
                // The exception line is appended with the port and system time, and the log is
                // written at once. The finally block then writes logData again, since
                // writeLoggingcode cannot be SecondCheckOK on this path.
                logData = logData + $"[{port}:" + AuthLogHelper.GetSystemTime() + "] 授权异常：" + ex.Message + "+ \r\n";
                AuthLogHelper.Write(logData);

                // The detail joins the message, baud rate, port and serialized authInfo with no
                // separators. For example, "Timeout", 115200 and "COM3" produce
                // "Timeout115200COM3" followed by the JSON.
                return ReturnMessage(-1, out retMsg, false, ex.Message + baudRate + port + JsonConvert.SerializeObject(authInfo));
            }
            finally
            {
                // Same cleanup as in Auth, tested against SecondCheckOK: a failure message is
                // sent, the server is stopped, and the log is written unless the check succeeded.
                if (retMsg != null && retMsg.Code != (int)CommonMsgCode.SecondCheckOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                m_server?.Stop();
                if (writeLoggingcode != CommonMsgCode.SecondCheckOK)
                {
                    logEncrypt = false;
                    AuthLogHelper.Write(logData);
                }
            }
        }

        /// <summary>
        /// Chooses the pin sequence by matching modelChip text; every check lower-cases the name
        /// first, so a name such as "RTL8711" gets the RTL reset.
        /// </summary>
        private void HardReset(string modelChip)
        {
            // The first matching test wins, in this order: ECR6600, then BL608, then the RTL
            // models, then the base reset. For example, "ECR6600-TS2D-X" gets the ECR6600
            // sequence, "BL608A" gets the BL608 sequence, and a name matching none falls to
            // ResetModel.
            if (modelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                ResetECR6600Model(this.m_server);
            }
            else if(modelChip.ToLower().Contains("bl608"))
            {
                ResetBL608(this.m_server);
            }
            else if (modelChip.ToLower().Contains("rtl8711") || modelChip.ToLower().Contains("rtl8710")
                            || modelChip.ToLower().Contains("rtl8196") || modelChip.ToLower().Contains("rtl8720"))
            {
                // The RTL reset reads m_server itself instead of taking it as an argument, and it
                // does not take resetLock.
                ResetRtlModel();
            }
            else
            {
                // Any chip not named above gets the base class reset with the current server.
                ResetModel(this.m_server);
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance in the process. Only one ECR6600 or BL608
        /// signal sequence runs at a time across all ports.
        /// </summary>
        static object resetLock = new object();
        /// <summary>
        /// The sequence toggles RTS and DTR in five steps with 100 ms between them, holding
        /// resetLock for about 400 ms and ending with both signals false. Any exception is
        /// swallowed, so HardReset never throws from here and the caller goes on to SwitchTestMode
        /// either way.
        /// </summary>
        void ResetECR6600Model<T>(T obj) where T : class, ICommunicationServer, new()
        {
            try
            {
                lock (resetLock)
                {
                    // The signal extension is fetched again for each step from the same server.
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, false);
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, true);//关掉3.3v
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, true);
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, false);
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.RTS, false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The sequence drives DTR high, low and high again with 100 ms gaps, about 200 ms under
        /// resetLock, and leaves DTR high. Exceptions are swallowed as in the ECR6600 sequence.
        /// </summary>
        void ResetBL608<T>(T obj) where T : class, ICommunicationServer, new()
        {
            try
            {
                lock (resetLock)
                {
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, true);//关掉3.3v
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, false);
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.DTR, true);
                }
            }
            catch (Exception)
            {
            }
        }


        private void ResetRtlModel()
        {
            // The arguments are passed as they stand to the server's own module reset.
            m_server.ModuleReset(1, 20, 300);
        }
    }
}
