/*
 * Runs the serial-port provisioning of a Wi-Fi or cellular module against cloud data. Auth checks
 * the input and opens a WiFiComServer, puts the module into test mode, and writes cloud-issued
 * data: MAC, keys, certificates, HomeKit, FFS, Matter, country code and config files. It then
 * hard-resets the module, re-enters test mode and reads everything back before a final cloud
 * check. AuthSecondCheck repeats only the read-back and the cloud second check on a module that
 * was already written. Both methods build m_server afresh, share logData and logEncrypt, and stop
 * the server and write the log in their finally blocks. HardReset picks a reset signal sequence
 * from the chip name.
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
using Calrebex.AuthCollection.Model.WifiAuthModel;
using Calrebex.Module;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// Serial-port authorization for Wi-Fi style modules. It builds on SerialPortAuthBase members
    /// such as InputCheck, SerialPortConnect, SendAuthProgress, ReturnMessage, logData and
    /// logEncrypt, and adds the module command sequence through WifiAuthBll.
    /// </summary>
    public class WifiAuthBase : SerialPortAuthBase
    {
        /// <summary>
        /// Chooses order mode or token mode. Order mode adds CloudAuthCheck, SN and IMEI report
        /// checks, Register, order-side FFS and HomeKit lookup by SN, and CloudCheckWithChipId.
        /// Token mode uses the token variants, and Auth rejects open_sdk tokens in token mode.
        /// </summary>
        public bool isOrderAuth { get; set; }

        /// <summary>
        /// Replaced by a newly built server on each Auth or AuthSecondCheck call and read by
        /// HardReset. It is stopped in finally with a null-conditional call, because a failure
        /// before Build leaves it null or still holding the previous server.
        /// </summary>
        public WiFiComServer m_server { get; set; }

        /// <summary>
        /// Instruction codes this class handles. Before CheckInstructions compares them with the
        /// codes in the token's instructionsV2 list, Auth appends WifiInstructionV2 to this list.
        /// </summary>
        public List<string> WifiInstruction = new List<string>() { "firmware_config", "country_code", "homekit", "ffs", "telecom_direct_connect", "non_inductive_dist_network", "matter", "pin_hotspot", "order_report_sn", "report_imei", "lock_file", "sweeper_local_auth_sign", "lock_boot_pic" };

        /// <summary>
        /// Also drives the production-instruction loops near the end of Auth. The write loop sends
        /// only tyabimydvc, and the read-back loop checks tyabimydvc and tyabifwupw.
        /// </summary>
        public List<string> WifiInstructionV2 = new List<string>() { "enable_secure_boot", "tyabimydvc", "tyabifwupw", "tyabijdstw", "ffs_token", "tyabi9jap4", "smart_things" , "tyabiptyp9" ,"open_sdk"};

        /// <summary>
        /// One instance per object. After a full successful Auth its Mac and Uuid are set from the
        /// register response and it is passed to SendAuthData.
        /// </summary>
        AuthDataRsp authData = new AuthDataRsp();

        /// <summary>
        /// Runs every step in a fixed order and stops at the first failing step, returning false or
        /// the result of ReturnMessage with retMsg describing the failure. It returns true only
        /// after the final cloud check and the last progress report; successAmount is set only by
        /// that cloud check.
        /// </summary>
        public override bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            // Both out values are set before anything can fail, so every early return and the
            // catch leave them assigned, and finally sees Code -1 unless a later step replaces
            // retMsg.
            retMsg = new AuthResultModel()
            {
                Code = -1
            };

            // InputCheck and CloudAuthCheck fill this with their error code, which is passed
            // straight to ReturnMessage on failure.
            int code = CommonMsgCode.AuthStart;
            try
            {
                // The chip name selects the reset sequence, the T3/T5 short-code step and the RTL
                // data branch. A missing token result throws here, inside the try, so the catch
                // reports it with code -1.
                string ModelChip = authInfo.m_tokenInfo.result.moduleModelChip;
                // The hotspot name passed to SetConfig. When the token has pin_hotspot, the cloud
                // PIN step replaces it before the second config write.
                string wifi = authInfo.m_tokenInfo.result.wifiHotspotName;
                //输入信息检查
                SendAuthProgress(AuthMsgCode.AuthInputCheck, 2);
                // Input is checked before the serial port is opened, so a bad request never
                // touches the hardware.
                if (!InputCheck(port, authInfo, out code))
                    return ReturnMessage(code, out retMsg, false, "");

                //订单鉴权需要检查订单相关信息
                if (isOrderAuth)
                {
                    // Order-specific checks apply only in order mode; token mode goes straight on
                    // to the instruction check.
                    if (!CloudAuthCheck(authInfo, out code))
                        return ReturnMessage(code, out retMsg, false, "");
                }
                //指令集检查
                WifiInstruction.AddRange(WifiInstructionV2);
                // Compares the combined instruction lists with the codes carried in the token. On
                // mismatch the out string names the offending instruction and becomes the detail
                // of the DismatchInstruction message.
                if (!CheckInstructions(WifiInstruction, authInfo.m_tokenInfo?.result?.instructionsV2.Select(t => t.code).ToList(), out string instruction))
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, instruction);

                //串口打开与对象初始化
                var serialPortBuilder = SerialPortConnect(port, baudRate);
                // From here on the port is open, which is why finally calls m_server?.Stop() on
                // every exit path.
                m_server = serialPortBuilder.Build<WiFiComServer>();
                // The server is started before the log handler below is attached; every later
                // command runs through this started server.
                m_server.Start();
                //串口日志绑定
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    // Each serial log line goes both to the live progress view and into the
                    // accumulated port log.
                    SendLogProgress(arg);

                    // Passes the field by ref, so the text keeps growing across the run and is
                    // what AuthLogHelper.Write stores in finally.
                    GetPortLog(ref this.logData, port, arg);
                };
                // Every module command below goes through this wrapper around the open server.
                var calrebexWifi = new WifiAuthBll(m_server);
                //授权流程
                //切入测试模式
                var enterTestModeResult = new EnterTestModeRsp();
                // When the caller supplies a test-mode response in ExternInfo, the first element
                // is reused and the reset and SwitchTestMode are skipped. If that element is not
                // an EnterTestModeRsp, the cast throws and the catch returns -1.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    enterTestModeResult = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    // The module is hard-reset before test mode is requested. Retry counts and the
                    // receive interval come from authConfig.WifiConfig.EnterTestConfig.
                    HardReset(ModelChip);
                    // Fills enterTestModeResult. Its IsChip, IsDeviceCertificate, SL and
                    // IsSupportLocalAuthAuthen values switch later steps on or off.
                    if (!calrebexWifi.SwitchTestMode(ref enterTestModeResult, authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                        return false;

                    // This progress value is reported only on the reset path, not when ExternInfo
                    // supplied the response.
                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);
                }

                // ECR6600-T3/T5 发码前先写短码
                if (ModelChip.ToLower().Contains("t3") || ModelChip.ToLower().Contains("t5"))
                {
                    // The lowercase match means any chip name containing t3 or t5 takes this step;
                    // for example "ECR6600-T3" becomes "ecr6600-t3", which contains "t3". Only the
                    // success of GetLOTid, run with a 3000 timeout argument, decides whether to
                    // continue.
                    var lotid = string.Empty;
                    if (!calrebexWifi.GetLOTid(ref lotid, out retMsg, 3000))
                        return false;
                }
                // 订单上报sn检查
                if (isOrderAuth)
                {
                    // Only in order mode, and only when the token carries order_report_sn, the
                    // cloud confirms the SN reported for this order before anything is written.
                    if (authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "order_report_sn"))
                    {
                        if (!CalrebexCloudHelp.ReportSnCheck(authInfo.orderCode, authInfo.cloudAuthReq.sn, out retMsg))
                            return false;

                        SendAuthProgress(AuthMsgCode.CheckSNReportOK, 6);
                    }

                    if (authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "report_imei"))
                    {
                        // The IMEI is read from the module first and then confirmed with the cloud
                        // against the order code and SN.
                        var imei = "";
                        if (!calrebexWifi.ReadImei(ref imei, out retMsg))
                            return false;
                        SendAuthProgress(AuthMsgCode.ReadImeiOK, 6);
                        if (!CalrebexCloudHelp.ReportImeiCheck(authInfo.orderCode, authInfo.cloudAuthReq.sn, imei, out retMsg))
                            return false;

                        SendAuthProgress(AuthMsgCode.CheckIMEIReportOK, 7);
                    }

                }

                // 纯opensdk鉴权检查
                bool bOpenSdk = authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "open_sdk");
                // An open_sdk token is accepted only in order mode; in token mode it fails at once
                // with NotSupportTokenOpenSdk.
                if (!isOrderAuth && bOpenSdk)
                    return ReturnMessage(AuthMsgCode.NotSupportTokenOpenSdk, out retMsg, false, "");

                // The open_sdk branch reads the efuse UUID and, when it has one, asks the cloud
                // for a producibility decision keyed by that UUID and the token id.
                if (isOrderAuth && bOpenSdk)
                {
                    SendAuthProgress(AuthMsgCode.OpenSdkFeatureStart, 8);
                    var uuidResult = new GetEfuseUuidRsp();
                    AuthResultModel epMsg = null;
                    // Both a failed read, run with an 8000 timeout argument, and an empty UUID
                    // only skip the judgment below and never fail the run. epMsg holds the read's
                    // message and is not passed on.
                    bool bUuid = calrebexWifi.GetEfuseUuid(ref uuidResult, out epMsg, 8000) && !string.IsNullOrEmpty(uuidResult.Uuid);
                    if (bUuid)
                    {
                        SendAuthProgress(AuthMsgCode.ReadEfuseUuidOK, 8);
                        SendAuthProgress(AuthMsgCode.PmsJudgeEfuseStart, 8);
                        var rspPms = new AuthEnforceabilityRsp();
                        // Once a UUID was read, a negative or failed judgment stops the run with
                        // retMsg from PMSProducibilityJudgment.
                        if (!calrebexWifi.PMSProducibilityJudgment(uuidResult.Uuid , authInfo.m_tokenInfo.result.id, ref rspPms, out retMsg))
                            return false;
                    }
                    else
                    {
                        SendAuthProgress(AuthMsgCode.SkipPmsJudgeEfuse, 8);
                    }
                }

                //拿固件指纹
                if (authInfo.authConfig.WifiConfig.getFirmwareFinger)
                {
                    // The firmware fingerprint is read only when getFirmwareFinger is set in the
                    // Wi-Fi config, and uses the token info.
                    var fingerRsp = new GetMasterFirmwareFingerRsp();
                    if (!calrebexWifi.FirmwareFingerprint(authInfo.m_tokenInfo, ref fingerRsp, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.FingerprintOK, 9);
                }

                //加密芯片处理
                string SelChipID = string.Empty;
                // When test mode reports an encryption chip, it is initialized here. Its selChipID
                // is passed to CloudCheckWithChipId in order mode and stays empty otherwise.
                if (enterTestModeResult.IsChip)
                {
                    var encryptChipResult = new EncryptChipInitRsp();
                    if (!calrebexWifi.SetEncryptChip(ref encryptChipResult, out retMsg))
                        return false;

                    SelChipID = encryptChipResult.selChipID;
                    SendAuthProgress(AuthMsgCode.EncryptChipOK, 10);
                }

                // The RF check runs only when the request sets isReadRFFlag.
                if (authInfo.isReadRFFlag)
                {
                    //擦写检查
                    if (!calrebexWifi.GetCheckRF(out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadRFOK, 12);
                }

                //京东数据授权
                if (ModelChip.Contains("RTL"))
                {
                    // This test uses a case-sensitive Contains("RTL"), unlike the lowercase chip
                    // checks elsewhere. The branch also needs a non-empty capability list.
                    if (authInfo.m_tokenInfo.result.cloudCapabilityList != null && authInfo.m_tokenInfo.result.cloudCapabilityList.Any())
                    {
                        // Find returns the element type's default value when nothing matches, so
                        // comparing the result with 2 tests whether capability 2 is present; for
                        // example [1, 2] yields 2 and [1, 3] yields 0.
                        if (authInfo.m_tokenInfo.result.cloudCapabilityList.Find(p => p == 2) == 2)
                        {
                            // Asks for the record keyed by the request's SN within this order and
                            // token, printed "Y", as the first page of up to 50 entries.
                            var queryMacSN = new QueryMacSNReqParas()
                            {
                                orderCode = authInfo.orderCode,
                                tokenId = authInfo.m_tokenInfo.result.id,
                                keyType = "sn",
                                key = authInfo.cloudAuthReq.sn,
                                printed = "Y",
                                offset = 0,
                                limit = 50
                            };
                            var macSNResult = new QueryMacSNRspParas();
                            // The key from the cloud is written, read back and compared; any
                            // failure ends the run.
                            if (!calrebexWifi.JDRegister(queryMacSN, ref macSNResult, out retMsg))
                                return false;

                            SendAuthProgress(AuthMsgCode.GetKeyOK, 15);

                            if (!calrebexWifi.SetJDkey(macSNResult, out retMsg))
                                return false;

                            SendAuthProgress(AuthMsgCode.WriteJDKeyOK, 20);

                            var jdKEY = string.Empty;
                            if (!calrebexWifi.GetJDkey(ref jdKEY, out retMsg))
                                return false;

                            SendAuthProgress(AuthMsgCode.ReadJDKeyOK, 22);

                            // Only the first returned entry's jdSecretKey is compared, so a
                            // read-back that differs from it fails with JDKeyCompareFail.
                            if (jdKEY != macSNResult.result.datas[0].jdSecretKey)
                                return ReturnMessage(AuthMsgCode.JDKeyCompareFail, out retMsg, false, "");

                            // When capability 2 is the only one in the list, the run is
                            // data-key-only. It optionally writes the firmware config file and
                            // then returns at once, skipping MAC, register, key writes and the
                            // final cloud check.
                            if (authInfo.m_tokenInfo.result.cloudCapabilityList.Count == 1)
                            {
                                if (authInfo.m_tokenInfo.result.supportFirmwareConfig)
                                {
                                    // The config file is fetched locally, then DownloadOEM,
                                    // ParametricFileTransfer and EndOrCheckFile run in that order
                                    // with the same file name; the firmware_config step later in
                                    // Auth uses the same sequence.
                                    if (!DownLoadConfigFile(authInfo, out string fileName, out retMsg))
                                        return false;

                                    if (!calrebexWifi.DownloadOEM(fileName, out retMsg))
                                        return false;

                                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 40);

                                    if (!calrebexWifi.ParametricFileTransfer(fileName, out retMsg))
                                        return false;

                                    SendAuthProgress(AuthMsgCode.ParamFileTransferOK, 60);

                                    if (!calrebexWifi.EndOrCheckFile(fileName, out retMsg))
                                        return false;

                                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 100);
                                }
                                // This early exit never reaches SendAuthData or the final AuthOK
                                // progress report at 100 for the full flow.
                                return ReturnMessage(CommonMsgCode.AuthOK, out retMsg, false, "");
                            }
                        }
                    }
                }

                // The tyabi9jap4 instruction, if present, is used twice: here its register-center
                // data is written before MAC handling, and later it is compared with the register
                // center assigned by the cloud.
                var deviceAuthResult = authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(x => x.code == "tyabi9jap4");
                // 写at:ip:port
                if (deviceAuthResult != null)
                {
                    // extConfig is JSON whose private_cloud_dns_config field holds another JSON
                    // document as a string. That inner string is parsed by the next line.
                    var assignPush = JsonConvert.DeserializeAnonymousType(deviceAuthResult.extConfig, new
                    {
                        private_cloud_dns_config = ""
                    });
                    // The inner JSON becomes the register-center object written to the
                    // registerCenterMf target.
                    var resPrivateCloudDns = JsonConvert.DeserializeObject<DeviceAuthResAssignPskRegisterCenter>(assignPush.private_cloud_dns_config);
                    if (!calrebexWifi.WriteDeviceCentre(SetCertificateTypeEnum.registerCenterMf, resPrivateCloudDns, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteRegisterCenterOK, 18);
                }


                //MAC号处理
                var macresult = new GetMacAndMuidRsp();

                //添加CAT.1非授权MAC读取
                bool readMacSwitch = (authInfo.m_tokenInfo.result.type.ToLower().Contains("nb") || authInfo.m_tokenInfo.result.type.ToLower().Contains("gprs")) ? false : true;
                // readMacSwitch starts false for types containing nb or gprs, for example "NB-IoT"
                // lowercased to "nb-iot", and true otherwise. A cat1 type also turns it off when
                // the component property readMac has the value "1".
                if (authInfo.m_tokenInfo.result.type.ToLower().Contains("cat1"))
                {
                    if (authInfo.m_tokenInfo.result.componentPropertyList?.Find(p => p.propertyKey == "readMac")?.propertyValue == "1")
                    {
                        readMacSwitch = false;
                    }
                }

                // When MAC reading is off, macresult stays a new, empty response. It is still
                // passed to Register, KeyCheck and the cloud checks.
                if (readMacSwitch)
                {
                    if (!calrebexWifi.GetMacAndMuid(ref macresult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadMacMuidOK, 20);
                }

                //鉴权与返回处理
                var cloudAuthRsp = new CloudAuthRspModel();
                if (isOrderAuth)
                {
                    // Order mode registers against the order; the response carries the MAC, UUID
                    // and keys used by every later write.
                    if (!calrebexWifi.Register(authInfo, macresult, ModelChip, ref cloudAuthRsp, out retMsg))
                        return false;
                }
                else
                {
                    // In token mode with matter, the instructions list is checked, not
                    // instructionsV2. An empty request SN is filled from the token through the ref
                    // into cloudAuthReq.sn before TokenRegister uses it.
                    if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                    {
                        if (string.IsNullOrEmpty(authInfo.cloudAuthReq.sn))
                        {
                            if (!CalrebexCloudHelp.GetTokenSn(authInfo.m_tokenInfo.result.id, ref authInfo.cloudAuthReq.sn, out retMsg))
                                return false;
                        }
                    }
                    // Token-mode registration fills cloudAuthRsp the same way as Register.
                    if (!calrebexWifi.TokenRegister(authInfo, macresult, ModelChip, ref cloudAuthRsp, out retMsg))
                        return false;
                }

                SendAuthProgress(AuthMsgCode.RegisterOK, 25);

                //mac wirte
                if (cloudAuthRsp?.result?.structMac == null || cloudAuthRsp.result.structMac.Count == 0)
                {
                    // Without a structMac list, the cloud MAC is written only when MAC reading is
                    // on, the module reported a non-null MAC, and that MAC differs from the
                    // cloud's.
                    if (readMacSwitch && cloudAuthRsp.result.mac != macresult.Mac && macresult.Mac != null)
                    {
                        if (!calrebexWifi.SetMac(cloudAuthRsp.result.mac, out retMsg))
                            return false;

                        SendAuthProgress(AuthMsgCode.WriteMacOK, 30);
                    }
                }

                //模块Mac以structMac中正式的MAC为准
                if (cloudAuthRsp?.result?.structMac != null && cloudAuthRsp?.result?.structMac?.Count > 0)
                {
                    // With a structMac list, the entry flagged authMac "Y" must equal the plain
                    // MAC before anything is written. When no entry has that flag, Find returns
                    // null, reading mac throws, and the catch reports -1.
                    if (readMacSwitch)
                    {
                        var signMac = cloudAuthRsp.result.structMac.Find(cap => cap.authMac == "Y").mac;
                        // A mismatch fails with both values in the detail text, the structMac
                        // value first and the plain MAC second.
                        if (cloudAuthRsp.result.mac != signMac)
                            return ReturnMessage(AuthMsgCode.AuthMacNotSelfconsistent, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthMacNotSelfconsistent) + "structMac是" + signMac + "，常规MAC值是" + cloudAuthRsp.result.mac);

                        // Here the MAC is written whenever it differs from the module's value,
                        // with no null check on the module MAC as in the branch above.
                        if (cloudAuthRsp.result.mac != macresult.Mac)
                        {
                            if (!calrebexWifi.SetMac(cloudAuthRsp.result.mac, out retMsg))
                                return false;

                            SendAuthProgress(AuthMsgCode.WriteMacOK, 30);
                        }
                    }
                }

                //写证书和私钥
                if (enterTestModeResult.IsDeviceCertificate)
                {
                    var deviceCertificateByUuidRsp = new DeviceCertificateByUuidRsp();
                    // When test mode reports IsDeviceCertificate, the certificate and private key
                    // are fetched by the registered UUID and the token id.
                    if (!CalrebexCloudHelp.GetCertificateInfo(cloudAuthRsp.result.uuid, authInfo.m_tokenInfo.result.id, ref deviceCertificateByUuidRsp, out retMsg))
                        return false;

                    // Both the certificate and the key must be non-empty, otherwise the run fails
                    // with CerfOrKeyNull before either is written.
                    if (string.IsNullOrEmpty(deviceCertificateByUuidRsp.result.certificateContent) || string.IsNullOrEmpty(deviceCertificateByUuidRsp.result.privateKey))
                        return ReturnMessage(CommonMsgCode.CerfOrKeyNull, out retMsg, false, "");

                    ///2022年9月15日  根据最新的2020V2.5 MP 烧录工装指令集文档的最新指令要求，更新以下函数

                    SendAuthProgress(AuthMsgCode.WritingCer, 32);
                    // The certificate is written first and the private key second, each with the
                    // CRC32 supplied by the cloud for that content.
                    if (!calrebexWifi.WriteConfigPartition(WriteCertificateKeyEnum.Certificate, deviceCertificateByUuidRsp.result.certificateContent, deviceCertificateByUuidRsp.result.crc32CertificateContent, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WritingKey, 34);
                    if (!calrebexWifi.WriteConfigPartition(WriteCertificateKeyEnum.privateKey, deviceCertificateByUuidRsp.result.privateKey, deviceCertificateByUuidRsp.result.crc32PrivateKey, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteCerKeyOK, 36);
                }
                // 写锁屏开机图片 2022-09-19
                if (authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(x => x.code == "lock_boot_pic") != null)
                {
                    // A lock_boot_pic instruction first fetches the resource info for that
                    // instruction and token, then downloads the file with its CRC, then transfers
                    // it to the module.
                    var lockBootPicRsp = new GetResByInstructionRsq();
                    if (!CalrebexCloudHelp.GetResFileByInstructionAndToken(authInfo.m_tokenInfo.result.id, "lock_boot_pic", ref lockBootPicRsp, out retMsg))
                        return false;
                    if (!DownLoadDoorlockFile(authInfo, lockBootPicRsp.result.info, out string lockBootPic, out string lockBootPicCRC, out retMsg))
                        return false;
                    // On transfer failure, only Message is set on a new result object, taken from
                    // TransFileToDev's out text.
                    if (!calrebexWifi.TransFileToDev("lock_boot_pic", lockBootPic, lockBootPicCRC, out string lockBootPicMsg))
                    {
                        retMsg = new AuthResultModel()
                        {
                            Message = lockBootPicMsg,
                        };
                        return false;
                    }
                }
                // 写锁屏其它资源文件 2022-08-22
                if (authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(x => x.code == "lock_file") != null)
                {
                    // The lock_file resources follow the same fetch, download and transfer
                    // sequence as the boot picture above.
                    var lockFileRsp = new GetResByInstructionRsq();
                    if (!CalrebexCloudHelp.GetResFileByInstructionAndToken(authInfo.m_tokenInfo.result.id, "lock_file", ref lockFileRsp, out retMsg))
                        return false;
                    if (!DownLoadDoorlockFile(authInfo, lockFileRsp.result.info, out string lockFile, out string lockFileCRC, out retMsg))
                        return false;
                    if (!calrebexWifi.TransFileToDev("lock_file", lockFile, lockFileCRC, out string lockFileMsg))
                    {
                        retMsg = new AuthResultModel()
                        {
                            Message = lockFileMsg,
                        };
                        return false;
                    }
                }
                // 扫地机localauth签名 2022年10月31日
                if (authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(x => x.code == "sweeper_local_auth_sign") != null)
                {
                    // The module computes a hash (3000 timeout argument), the cloud signs it for
                    // this UUID, and the signature is written back wrapped as JSON; for example, a
                    // sign of "abc" is written as {"data":"abc"}.
                    var hashString = string.Empty;
                    if (!calrebexWifi.GetSweeperSignHash(ref hashString, out retMsg, 3000))
                        return false;
                    var getSweeperSignResult = new GetSweeperSignRspParas();
                    if (!CalrebexCloudHelp.GetSweeperSign(cloudAuthRsp.result.uuid, hashString, ref getSweeperSignResult, out retMsg))
                        return false;

                    var dataJson = JsonConvert.SerializeObject(new { data = getSweeperSignResult.result.sign });
                    if (!calrebexWifi.WriteSweeperSign(dataJson, out retMsg))
                        return false;
                }

                //homekit处理
                var HomeKitInfoResult = new GetHomeKitDataRsp();
                // Declared outside the HomeKit branch because the read-back after the restart
                // compares the module against this same request.
                var setHomekitAtokenReq = new SetHomekitAtokenReq();
                // This write is gated on instructionsV2, while the HomeKit read-back further down
                // is gated on the instructions list.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "homekit"))
                {
                    if (isOrderAuth)
                    {
                        // Order mode fetches HomeKit data by SN; token mode fetches it by the UUID
                        // returned from registration.
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref HomeKitInfoResult, out retMsg))
                            return false;
                    }
                    else
                    {
                        if (!CalrebexCloudHelp.GetHomekitByUuid(cloudAuthRsp.result.uuid, ref HomeKitInfoResult, out retMsg))
                            return false;
                    }

                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 38);

                    // Every field comes from the fetched HomeKit data except Sn, which comes from
                    // the request.
                    setHomekitAtokenReq = new SetHomekitAtokenReq
                    {
                        AccessoryName = HomeKitInfoResult.result.accessoryName,
                        Manufacture = HomeKitInfoResult.result.manufacture,
                        Model = HomeKitInfoResult.result.model,
                        Sn = authInfo.cloudAuthReq.sn,
                        Auuid = HomeKitInfoResult.result.auuid,
                        Atoken = HomeKitInfoResult.result.atoken,
                        SetupCode = HomeKitInfoResult.result.setupCode,
                        SetupId = HomeKitInfoResult.result.setupId,
                        SetupSalt = HomeKitInfoResult.result.setupSalt,
                        SetupVerify = HomeKitInfoResult.result.setupVerify,
                        ProductData = HomeKitInfoResult.result.productData,
                    };

                    SendAuthProgress(AuthMsgCode.WritingHomeKit, 40);

                    if (!calrebexWifi.HomekitDataWrite(setHomekitAtokenReq, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteHomeKitOK, 42);
                }

                //FFS存储+校验
                WssConfigModel retffs = null;

                // In order mode any code containing "ffs" matches, so "ffs_token" also selects
                // this order-side branch.
                if (isOrderAuth && authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("ffs")))
                {
                    GetFFSInfoBySNRsp FFSInfoResult = null;

                    // Fills retffs. Its JSON text and that text's CRC32 are what get written and
                    // then checked.
                    if (!calrebexWifi.GetFFSInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref FFSInfoResult, ref retffs, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.CheckFfsInfoOk, 44);

                    var json = JsonConvert.SerializeObject(retffs);

                    // The CRC is computed over the exact serialized text sent to the module, so
                    // the CRC check afterwards compares against the same bytes.
                    int crc32 = FileToCRC32.GetCRC32(json);

                    if (!calrebexWifi.WriteFFSInfo(json, crc32, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteFfsOK, 46);

                    // After writing, the module's stored data is checked against the same CRC
                    // value.
                    if (!calrebexWifi.CheckCRCFFSInfo(crc32, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.FfsCrcCheckOK, 48);
                }
                else if (!isOrderAuth && authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("ffs_token")))
                {
                    GetWssTokenRsp FFSInfoResult = null;

                    // Token mode needs a code containing "ffs_token" and looks the data up by
                    // token id and SN. After that, the write and CRC steps match the order branch.
                    if (!calrebexWifi.GetTokenFFSInfo(authInfo.cloudAuthReq.tokenId, authInfo.cloudAuthReq.sn, ref FFSInfoResult, ref retffs, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.CheckFfsInfoOk, 44);

                    var json = JsonConvert.SerializeObject(retffs);

                    int crc32 = FileToCRC32.GetCRC32(json);

                    if (!calrebexWifi.WriteFFSInfo(json, crc32, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteFfsOK, 46);

                    if (!calrebexWifi.CheckCRCFFSInfo(crc32, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.FfsCrcCheckOK, 48);
                }

                //无感配网
                var GetInductiveInfoResult = new GetNonInductiveInfoRsp();
                // The non-inductive network data is fetched by order code and SN and written. The
                // same response object is used for the read-back after the restart.
                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    if (!calrebexWifi.GetInductiveInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref GetInductiveInfoResult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.GetInductiveOK, 50);

                    if (!calrebexWifi.SetInductive(GetInductiveInfoResult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteInductiveOK, 52);
                }

                //CAT.1私有APP参数写入
                var getRetInfo = new TelecomResinfoRsp();
                // The telecom resource info is looked up by SN, and only its TelecomInfo part is
                // written to the module.
                if (authInfo.m_tokenInfo.result.instructions.Contains("telecom_direct_connect"))
                {
                    if (!CalrebexCloudHelp.GetTelecomResInfo(authInfo.cloudAuthReq.sn, ref getRetInfo, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.GetTelecomOK, 54);

                    if (!calrebexWifi.SetTelecomRes(getRetInfo.result.TelecomInfo, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteTelecomOK, 56);
                }

                // P0/P1写入
                if (enterTestModeResult.SL != -1)
                {
                    // An SL of -1 skips this first key write and the resource-assignment steps
                    // below. Here, types without "wifi" get IMEI and PSK from the cloud and use
                    // SetConfig_2, with the nb flag chosen by type.
                    if (!authInfo.m_tokenInfo.result.type.ToLower().Contains("wifi"))
                    {
                        string imei = "";
                        string psk = "";
                        bool b_nb = authInfo.m_tokenInfo.result.type.ToLower().Contains("nb") ? true : false;
                        if (!calrebexWifi.GetImeiAndPsk(authInfo.orderCode, authInfo.m_tokenInfo.result.id, authInfo.cloudAuthReq.sn, b_nb, out imei, out psk, out retMsg))
                            return false;

                        if (!calrebexWifi.SetConfig_2(authInfo.m_tokenInfo, cloudAuthRsp, enterTestModeResult, imei, psk, out retMsg))
                            return false;
                    }
                    else
                    {
                        // The Wi-Fi write passes the hotspot name as it stands at this point and
                        // an empty last argument. The second config write after resource
                        // assignment passes the assigned PSK key instead.
                        if (!calrebexWifi.SetConfig(authInfo.m_tokenInfo, cloudAuthRsp, enterTestModeResult, wifi, out retMsg, ""))
                            return false;
                    }

                    SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 60);
                }

                // Stays empty unless pin_hotspot is present. It is written after the config write
                // and read back after the restart.
                string distributeNetPin = string.Empty;
                if (authInfo.m_tokenInfo.result.instructions.Contains("pin_hotspot"))
                {
                    // 2022-11-25, 配网PIN写入
                    var wifipin = "";
                    // The cloud returns both the distribution PIN and a Wi-Fi PIN for this token
                    // and UUID; the Wi-Fi PIN replaces the hotspot name for the second config
                    // write.
                    if (!CalrebexCloudHelp.GetNetPin(authInfo.m_tokenInfo.result.id, cloudAuthRsp.result.uuid, "pin_hotspot", ref distributeNetPin, ref wifipin, out retMsg)) return false;
                    wifi = wifipin;
                    SendAuthProgress(AuthMsgCode.GetCloudPinOK, 62);
                }

                //公钥获取
                var publicKeyRsp = new PublicKeyRsp();
                // Only SL values above 1 read the public key from the module. For SL 0 or 1,
                // publicKeyRsp stays a new, empty response when it is passed to resource
                // assignment.
                if (enterTestModeResult.SL > 1)
                {
                    if (!calrebexWifi.GetMatterKeySL(SetCertificateTypeEnum.publicKeyMtls, ref publicKeyRsp, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadPublicKeyOK, 64);
                }

                //mtls安全证书下载
                var deviceAuthResAssignRsp = new DeviceAuthResAssignRsp();
                if (enterTestModeResult.SL != -1)
                {
                    // Resource assignment is keyed by SL, token id and the registered UUID, and
                    // gets the module public key. It fills deviceAuthResAssignRsp, which the
                    // certificate, register-center and key writes read.
                    if (!CalrebexCloudHelp.GetDeviceAuthResAssign(enterTestModeResult.SL, new DeviceAuthResAssignReq() { tokenId = authInfo.m_tokenInfo.result.id, uuid = cloudAuthRsp.result.uuid }, publicKeyRsp, ref deviceAuthResAssignRsp, out retMsg))
                        return false;

                    // For SL above 1 a device certificate is required. A missing one fails with
                    // GetResAssignFail and the ResRetNull description.
                    if (enterTestModeResult.SL > 1 && string.IsNullOrEmpty(deviceAuthResAssignRsp.result?.device_certificate.deviceCrt))
                        return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ResRetNull));

                    #region
                    // The required register-center fields depend on SL: SL 0 needs code and url0,
                    // and SL 1, 2 and 3 need ca plus url1, url2 or url3 respectively. For example,
                    // SL 2 with an empty url2 fails; other SL values pass unchecked.
                    if (deviceAuthResAssignRsp.result.register_center != null)
                    {
                        if (enterTestModeResult.SL == 0 && (string.IsNullOrEmpty(deviceAuthResAssignRsp.result?.register_center?.code) || string.IsNullOrEmpty(deviceAuthResAssignRsp.result.register_center.url0)))
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                        if (enterTestModeResult.SL == 1 && (string.IsNullOrEmpty(deviceAuthResAssignRsp.result.register_center.ca) || string.IsNullOrEmpty(deviceAuthResAssignRsp.result.register_center.url1)))
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                        if (enterTestModeResult.SL == 2 && (string.IsNullOrEmpty(deviceAuthResAssignRsp.result.register_center.ca) || string.IsNullOrEmpty(deviceAuthResAssignRsp.result.register_center.url2)))
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                        if (enterTestModeResult.SL == 3 && (string.IsNullOrEmpty(deviceAuthResAssignRsp.result.register_center.ca) || string.IsNullOrEmpty(deviceAuthResAssignRsp.result.register_center.url3)))
                            return ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CaRetNull));
                    }
                    #endregion

                    SendAuthProgress(AuthMsgCode.GetResAssignOK, 66);
                }

                //mtls安全证书写入
                if (enterTestModeResult.SL > 1)
                {
                    // The mTLS device certificate is written with the CRC32 from the cloud. The
                    // message from WriteCertificate becomes the failure detail.
                    if (!calrebexWifi.WriteCertificate(SetCertificateTypeEnum.mtlsCrt, deviceAuthResAssignRsp != null ? deviceAuthResAssignRsp.result?.device_certificate.deviceCrt : null, deviceAuthResAssignRsp.result.device_certificate.crc32DeviceCrt, out string message))
                        return ReturnMessage(AuthMsgCode.WriteResAssignFail, out retMsg, false, message);

                    SendAuthProgress(AuthMsgCode.WriteResAssignOK, 69);
                }

                //写入21Key和密钥服务器地址
                if (enterTestModeResult.SL != -1 && deviceAuthResAssignRsp.result.register_center != null)
                {
                    //模块已写的和云端返回的密钥服务器地址不相同时，说明鉴权域名下发错误
                    if (deviceAuthResult != null)
                    {
                        // When the tyabi9jap4 instruction was present, its register center,
                        // already written to the module, is parsed again and must match the
                        // cloud-assigned one. A mismatch fails before the assigned data overwrites
                        // it.
                        var assignPush = JsonConvert.DeserializeAnonymousType(deviceAuthResult.extConfig, new
                        {
                            private_cloud_dns_config = ""
                        });

                        var resPrivateCloudDns = JsonConvert.DeserializeObject<DeviceAuthResAssignPskRegisterCenter>(assignPush.private_cloud_dns_config);

                        // The comparison is the JSON-text equality in RegisterCenterEquals.
                        if (!RegisterCenterEquals(resPrivateCloudDns, deviceAuthResAssignRsp.result?.register_center))
                        {
                            FunctionHelper.ReturnMessage(AuthMsgCode.WriteRegisterCenterFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.WriteRegisterCenterError), false);
                            return false;
                        }
                    }

                    // Writes the cloud-assigned register center to the same registerCenterMf
                    // target used by the earlier tyabi9jap4 write.
                    if (!calrebexWifi.WriteDeviceCentre(SetCertificateTypeEnum.registerCenterMf, deviceAuthResAssignRsp?.result?.register_center, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteRegisterCenterOK, 70);
                }
                //1.0新架构，用户隐私开启
                logEncrypt = true;

                // logEncrypt was set just above and stays on until after the second key write;
                // finally also clears it, so an exception here cannot leave it set. For standard
                // plate making, accessKey is replaced by the runId followed by a fixed filler
                // before the key write reads cloudAuthRsp.
                if (authInfo.standardPlateMaking)
                {
                    cloudAuthRsp.result.accessKey = authInfo.runId + "AAAAAAAAAAAAAAAAAAAAAAAAAAAAA";
                }

                // The second key write happens after resource assignment. For nb types, only the
                // first tyabijdstw instruction's extConfig is sent to SetNBConfig; the loop breaks
                // after it.
                if (!authInfo.m_tokenInfo.result.type.ToLower().Contains("wifi"))
                {
                    if (authInfo.m_tokenInfo.result.type.ToLower().Contains("nb"))
                    {
                        foreach (var instr in authInfo.m_tokenInfo.result.instructionsV2)
                        {
                            if (instr.code == "tyabijdstw")
                            {
                                if (!calrebexWifi.SetNBConfig(instr.extConfig, out retMsg))
                                    return false;
                                SendAuthProgress(AuthMsgCode.WriteNbConfigOK, 72);
                                break;
                            }
                        }
                    }

                    string imei = "";
                    string psk = "";
                    bool b_nb = authInfo.m_tokenInfo.result.type.ToLower().Contains("nb") ? true : false;
                    // As in the earlier non-Wi-Fi branch, IMEI and PSK come from the cloud by
                    // order code, token id and SN, with the nb flag chosen by type.
                    if (!calrebexWifi.GetImeiAndPsk(authInfo.orderCode, authInfo.m_tokenInfo.result.id, authInfo.cloudAuthReq.sn, b_nb, out imei, out psk, out retMsg))
                        return false;

                    if (!calrebexWifi.SetConfig_2(authInfo.m_tokenInfo, cloudAuthRsp, enterTestModeResult, imei, psk, out retMsg))
                        return false;
                }
                else
                {
                    // The Wi-Fi write now carries the possibly PIN-replaced hotspot name and the
                    // assigned PSK key, or null when no PSK came back.
                    if (!calrebexWifi.SetConfig(authInfo.m_tokenInfo, cloudAuthRsp, enterTestModeResult, wifi, out retMsg, deviceAuthResAssignRsp?.result?.psk?.pskKey))
                        return false;
                }

                // This progress report comes right after the key write; logEncrypt is cleared just
                // below.
                SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 74);

                //1.0新架构，用户隐私关闭
                logEncrypt = false;

                // The distribution PIN fetched earlier is written only once the config write is
                // done.
                if (authInfo.m_tokenInfo.result.instructions.Contains("pin_hotspot"))
                {
                    //写入 分配配网PIN
                    if (!calrebexWifi.WriteDistributeNetPin(distributeNetPin, out retMsg)) return false;

                    SendAuthProgress(AuthMsgCode.WriteCloudPinOK, 76);
                }

                //获取模组本地签名hashString
                if (enterTestModeResult.IsSupportLocalAuthAuthen)
                {
                    // Local-auth signing reads a hash from the module, gets a signed local
                    // certificate from the cloud for this UUID and token, and writes it as JSON
                    // together with the CRC32 of that exact JSON text.
                    if (!calrebexWifi.ReadLocalSignHash(out string hashString, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.GetLocalSignHashOK, 78);

                    var setLocalSignRsp = new DeviceAuthResAssignRsp();
                    if (!CalrebexCloudHelp.GetDeviceLocalSignfAssign(cloudAuthRsp.result.uuid, authInfo.m_tokenInfo.result.id, hashString, ref setLocalSignRsp, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.GetLocalSignResOK, 79);

                    var dataJson = JsonConvert.SerializeObject(setLocalSignRsp.result.local_certificate);
                    if (!calrebexWifi.WriteLocalSign(dataJson, FileToCRC32.GetCRC32(dataJson), out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 80);
                }

                //包含matter指令处理
                if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    // For matter, a second public key of type publicKeyMatter is read and sent to
                    // resource assignment with the same SL, token id and UUID.
                    var publicKeyMatterRsp = new PublicKeyRsp();
                    if (!calrebexWifi.GetMatterKeySL(SetCertificateTypeEnum.publicKeyMatter, ref publicKeyMatterRsp, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadPublicKeyOK, 81);

                    var deviceMatterAssignRsp = new DeviceAuthResAssignRsp();
                    if (!CalrebexCloudHelp.GetDeviceAuthResAssign(enterTestModeResult.SL, new DeviceAuthResAssignReq() { tokenId = authInfo.m_tokenInfo.result.id, uuid = cloudAuthRsp.result.uuid }, publicKeyMatterRsp, ref deviceMatterAssignRsp, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.GetResAssignOK, 82);

                    // The DAC certificate is written first, then the PAI certificate, then the
                    // whole matter_resource object, each with its own failure code.
                    if (!calrebexWifi.WriteCertificate(SetCertificateTypeEnum.matterDacCrt, deviceMatterAssignRsp != null ? deviceMatterAssignRsp.result?.matter_resource.dacCrt : null, deviceMatterAssignRsp.result.matter_resource.crc32DacCrt, out string dacCrt))
                        return ReturnMessage(AuthMsgCode.WriteDACCrtFail, out retMsg, false, dacCrt);

                    SendAuthProgress(AuthMsgCode.WriteDACCrtOK, 83);

                    if (!calrebexWifi.WriteCertificate(SetCertificateTypeEnum.matterPaiCrt, deviceMatterAssignRsp.result.matter_resource.paiCrt, deviceMatterAssignRsp.result.matter_resource.crc32PaiCrt, out string paiCrt))
                        return ReturnMessage(AuthMsgCode.WritePAICrtFail, out retMsg, false, paiCrt);

                    SendAuthProgress(AuthMsgCode.WritePAICrtOK, 84);

                    if (!calrebexWifi.WriteMatterResource(SetCertificateTypeEnum.matterResource, deviceMatterAssignRsp != null ? deviceMatterAssignRsp.result?.matter_resource : null, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteMatterResOK, 85);
                }

                // 生产指令写入
                if (authInfo.m_tokenInfo.result.instructionsV2?.Count > 0)
                {
                    // Carries the device's error text into the failure message, prefixed with the
                    // instruction code.
                    string iMsg = "";
                    // Every V2 code the token carries passes the first test, but only tyabimydvc
                    // with a non-empty extConfig is written. Other codes reach continue.
                    foreach (string icode in WifiInstructionV2)
                    {
                        if (authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(iv2 => iv2.code == icode) != null)
                        {
                            if (icode != "tyabimydvc")
                            {
                                continue;
                            }
                            string ext = authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(iv2 => iv2.code == icode)?.extConfig;
                            if (!string.IsNullOrEmpty(ext))
                            {
                                GeneralTransInstructionsModel transInstructionsModel = new GeneralTransInstructionsModel()
                                {
                                    code = icode,
                                    extConfig = ext
                                };
                                // The instruction is sent as serialized JSON holding the code and
                                // its extConfig, under the transProductionInstructions command
                                // name.
                                bool B_Trans = calrebexWifi.GeneralWriteProduction(GeneralWriteOrReadEnum.transProductionInstructions.ToString(), JsonConvert.SerializeObject(transInstructionsModel), out iMsg);
                                if (!B_Trans)
                                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteProductionInstructionsFail, out retMsg, icode + " " + iMsg, false);
                                SendAuthProgress(AuthMsgCode.WriteProductionInstructionsOK, 89);
                            }
                        }
                    }
                }

                //write 国家码
                var setCountryCodeReq = new SetCountryCodeReq()
                {
                    Country = authInfo.m_tokenInfo.result.countryCode
                };

                // The country code is written only when the token has one; the same request value
                // is read back after the restart.
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                {
                    if (!calrebexWifi.SetCountryCode(setCountryCodeReq, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 90);
                }

                // firmware_config uses the same four-step file sequence as the data-key-only
                // branch.
                if (authInfo.m_tokenInfo.result.instructions.Contains("firmware_config"))
                {
                    if (!DownLoadConfigFile(authInfo, out string fileName, out retMsg))
                        return false;

                    if (!calrebexWifi.DownloadOEM(fileName, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 86);

                    if (!calrebexWifi.ParametricFileTransfer(fileName, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ParamFileTransferOK, 87);

                    if (!calrebexWifi.EndOrCheckFile(fileName, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 88);
                }

                //重新进测试模式，重启模块
                HardReset(ModelChip);

                // After the final hard reset, w801 modules get the connection's buffer cleared
                // before test mode is requested again.
                if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower().Contains("w801"))
                {
                    calrebexWifi.WifiComServer.ConnectEntity.ClearBuffer();
                }

                // Re-entering test mode overwrites enterTestModeResult, so KeyCheck and the cloud
                // check below use the response from after the restart.
                if (!calrebexWifi.SwitchTestMode(ref enterTestModeResult, authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                    return false;

                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 90);

                //回读和检查
                //NB配置回读
                if (authInfo.m_tokenInfo.result.type.ToLower().Contains("nb"))
                {
                    // The NB read-back checks the first tyabijdstw instruction's extConfig,
                    // matching the single write earlier.
                    foreach (var instr in authInfo.m_tokenInfo.result.instructionsV2)
                    {
                        if (instr.code == "tyabijdstw")
                        {
                            if (!calrebexWifi.ReadNBConfig(instr.extConfig, out retMsg))
                                return false;
                            SendAuthProgress(AuthMsgCode.ReadNbConfigOK, 91);
                            break;
                        }
                    }

                }

                //回读授权是否有效
                logEncrypt = true;
                var configRsp = new ConfigInfoReqAndRsp();
                // The config read-back is done with logEncrypt on. configRsp feeds both KeyCheck
                // and the final cloud check.
                if (!calrebexWifi.GetConfig(ref configRsp, authInfo.m_tokenInfo.result.productId, out retMsg))
                    return false;

                SendAuthProgress(AuthMsgCode.ReadConfigOK, 92);

                logEncrypt = false;

                //回读 国家码
                if (!string.IsNullOrEmpty(setCountryCodeReq.Country))
                {
                    // Passes the expected country code, the same value that was written.
                    if (!calrebexWifi.GetCountryCode(setCountryCodeReq.Country, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 93);
                }

                if (authInfo.m_tokenInfo.result.instructions.Contains("pin_hotspot"))
                {
                    //回读校验 配网PIN
                    if (!calrebexWifi.ReadDistributeNetPin(distributeNetPin, out retMsg)) return false;

                    SendAuthProgress(AuthMsgCode.ReadCloudPinOK, 94);
                }

                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    if (!calrebexWifi.GetInductive(GetInductiveInfoResult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadInductiveOK, 95);
                }

                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    // Compares the module with the request built during the write. The write was
                    // gated on instructionsV2, while this read-back is gated on the instructions
                    // list.
                    if (!calrebexWifi.ReadHomekit(setHomekitAtokenReq, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 96);

                    // Reports the HomeKit record as used by SN and auuid. Token mode also adds the
                    // registered UUID and calls the token variant.
                    var reportHomekitDataUsedReq = new ReportHomekitDataUsedReq()
                    {
                        sn = authInfo.cloudAuthReq.sn,
                        auuid = HomeKitInfoResult.result.auuid
                    };

                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.CheckHomekit(reportHomekitDataUsedReq, out retMsg))
                            return false;
                    }
                    else
                    {
                        reportHomekitDataUsedReq.uuid = cloudAuthRsp.result.uuid;
                        if (!CalrebexCloudHelp.CheckHomekitToken(reportHomekitDataUsedReq, out retMsg))
                            return false;
                    }

                    SendAuthProgress(AuthMsgCode.CheckHomeKitOK, 96);
                }

                if (enterTestModeResult.IsSupportLocalAuthAuthen)
                {
                    // Confirms the local signature written earlier, again only when test mode
                    // reports local-auth support.
                    if (!calrebexWifi.ReadLoaclSignResult(out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.GetLocalSignResultOK, 96);
                }

                //生产指令回读校验
                if (authInfo.m_tokenInfo.result.instructionsV2?.Count > 0)
                {
                    // The read-back covers tyabimydvc and tyabifwupw when the token carries them
                    // with a non-empty extConfig. It sends the code with an empty extConfig and
                    // expects JSON whose extConfig equals the token's exactly.
                    string iMsg = "";
                    foreach (var icode in WifiInstructionV2)
                    {
                        if (icode == "tyabimydvc" || icode == "tyabifwupw")
                        {
                            if (authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(iv2 => iv2.code == icode) != null)
                            {
                                string ext = authInfo.m_tokenInfo.result.instructionsV2.FirstOrDefault(iv2 => iv2.code == icode)?.extConfig;
                                if (!string.IsNullOrEmpty(ext))
                                {
                                    GeneralTransInstructionsModel transInstructionsModel = new GeneralTransInstructionsModel()
                                    {
                                        code = icode,
                                        extConfig = ""
                                    };
                                    bool B_Read = calrebexWifi.GeneralReadProduction(GeneralWriteOrReadEnum.transProductionInstructions.ToString(), JsonConvert.SerializeObject(transInstructionsModel), out string iCode, out iMsg);
                                    if (!B_Read)
                                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadProductionInstructionsFail, out retMsg, icode + " " + iMsg, false);
                                    else
                                    {
                                        try
                                        {
                                            // Unparseable JSON, a null result or a different
                                            // extConfig all fail with
                                            // CheckProductionInstructionsFail.
                                            var ioj = JsonConvert.DeserializeObject<GeneralTransInstructionsModel>(iCode);
                                            if (ioj?.extConfig != ext)
                                            {
                                                return FunctionHelper.ReturnMessage(AuthMsgCode.CheckProductionInstructionsFail, out retMsg, icode + " " + iMsg, false);
                                            }
                                        }
                                        catch
                                        {
                                            return FunctionHelper.ReturnMessage(AuthMsgCode.CheckProductionInstructionsFail, out retMsg, icode + " " + iMsg, false);
                                        }
                                    }

                                    SendAuthProgress(AuthMsgCode.CheckProductionInstructionsOK, 96);
                                }
                            }
                        }
                    }
                }

                //mac回读
                if (readMacSwitch)
                {
                    // After the restart the MAC is read again and compared ignoring case; for
                    // example, a cloud value "A1B2" and a module value "a1b2" match.
                    if (!calrebexWifi.GetMacAndMuid(ref macresult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadMacMuidOK, 96);

                    if (cloudAuthRsp.result.mac.ToLower() != macresult.Mac.ToLower())
                    {
                        string inf = "对比Mac失败：云端返回Mac为：" + cloudAuthRsp.result.mac + "模块Mac为：" + macresult.Mac;
                        return ReturnMessage(AuthMsgCode.MacCheckFail, out retMsg, false, inf);
                    }

                    SendAuthProgress(AuthMsgCode.MacCheckOK, 96);
                }

                //三个key的回读检查
                if (!calrebexWifi.KeyCheck(enterTestModeResult, authInfo.m_tokenInfo.result.productionId, configRsp, macresult, out retMsg, deviceAuthResAssignRsp?.result?.psk?.pskKey))
                    return false;

                // KeyCheck just above compares the read-back config with the test-mode response,
                // production id and MAC, using the assigned PSK key when there is one.
                SendAuthProgress(AuthMsgCode.KeyCheckOK, 98);

                //云端校验
                if (isOrderAuth)
                {
                    // Order mode passes SelChipID, which stays empty without an encryption chip.
                    // This check is what sets successAmount.
                    if (!calrebexWifi.CloudCheckWithChipId(enterTestModeResult, configRsp, macresult, authInfo, SelChipID, out successAmount, out retMsg))
                        return false;
                }
                else
                {
                    if (!calrebexWifi.TokenCloudCheck(enterTestModeResult, configRsp, macresult, authInfo, out successAmount, out retMsg))
                        return false;
                }

                //叠板数据保存
                if (authInfo.LaminatedBoardsEnable)
                {
                    // The stacked-board record is keyed by runId, SN and MAC in order mode and by
                    // runId and MAC in token mode.
                    if (isOrderAuth)
                    {
                        FunctionHelper.SaveStackedBoardInfo(authInfo.runId.ToString(), authInfo.cloudAuthReq.sn, macresult.Mac);
                    }
                    else
                    {
                        FunctionHelper.SaveStackedBoardInfo_Token(authInfo.runId.ToString(), macresult.Mac);
                    }
                }

                // These values reach SendAuthData only on the full success path.
                authData.Mac = cloudAuthRsp.result.mac;
                authData.Uuid = cloudAuthRsp.result.uuid;
                SendAuthData(authData);

                SendAuthProgress(CommonMsgCode.AuthOK, 100);

                // code is not read after this point in Auth; the finally block decides on retMsg.
                code = CommonMsgCode.AuthOK;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try is reported with code -1 and its message.
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // Failures are reported through SendMessageProgress using the text for
                // retMsg.Code, with MessageDetail as the detail.
                if (retMsg != null && retMsg.Code != CommonMsgCode.AuthOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }

                //串口关闭
                m_server?.Stop();

                // Auth always clears logEncrypt and writes the log, whether the run failed or
                // succeeded.
                logEncrypt = false;
                AuthLogHelper.Write(logData);
            }
        }

        /// <summary> 
        /// 鉴权二次校核，时钟异常条件下的重试机制 
        /// </summary> 
        public override bool AuthSecondCheck(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Initialized the same way as in Auth, so early exits leave both out values set.
            successAmount = 0;
            retMsg = new AuthResultModel
            {
                Code = -1
            };

            // Unlike in Auth, code is read in finally: the log is written only when it did not end
            // as SecondCheckOK.
            int code = CommonMsgCode.StartSecondCheck;
            // This line runs before the try, so a missing token result throws out of the method
            // instead of into the catch.
            string ModelChip = authInfo.m_tokenInfo.result.moduleModelChip;
            try
            {
                //输入信息检查
                SendAuthProgress(AuthMsgCode.AuthInputCheck, 2);
                // The same input and order checks as Auth run before the port opens.
                if (!InputCheck(port, authInfo, out code))
                    return ReturnMessage(code, out retMsg, false, "");

                //订单鉴权需要检查订单相关信息
                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code))
                        return ReturnMessage(code, out retMsg, false, "");
                }

                //串口打开与对象初始化
                var serialPortBuilder = SerialPortConnect(port, baudRate);
                // A new server replaces m_server for this check; finally stops it.
                m_server = serialPortBuilder.Build<WiFiComServer>();
                m_server.Start();
                //串口日志绑定
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    // The serial log is forwarded and accumulated the same way as in Auth.
                    SendLogProgress(arg);

                    GetPortLog(ref this.logData, port, arg);
                };

                // No writes follow; this wrapper is used only for reads, comparisons and the cloud
                // second check.
                var calrebexWifi = new WifiAuthBll(m_server);

                //切入测试模式
                var enterTestModeResult = new EnterTestModeRsp();
                // A supplied test-mode response skips the reset and SwitchTestMode, as in Auth.
                // Here the progress report below is sent in both cases.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    enterTestModeResult = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    //重启模块
                    HardReset(ModelChip);

                    if (!calrebexWifi.SwitchTestMode(ref enterTestModeResult, authInfo.authConfig.WifiConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.WifiConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                        return false;
                }

                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);

                //回读 国家码
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    // The country code is read back against the token's value only when the token
                    // has one.
                    if (!calrebexWifi.GetCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }

                //京东数据复测，先读再调云端校验，云端未返回授权状态则为未授权
                //京东数据授权
                if (ModelChip.Contains("RTL"))
                {
                    // For RTL chips with capability 2, the key is fetched from the cloud and
                    // compared with the module's copy, without writing it.
                    if (authInfo.m_tokenInfo.result.cloudCapabilityList != null && authInfo.m_tokenInfo.result.cloudCapabilityList.Any())
                    {
                        if (authInfo.m_tokenInfo.result.cloudCapabilityList.Find(p => p == 2) == 2)
                        {
                            var queryMacSN = new QueryMacSNReqParas()
                            {
                                orderCode = authInfo.orderCode,
                                tokenId = authInfo.m_tokenInfo.result.id,
                                keyType = "sn",
                                key = authInfo.cloudAuthReq.sn,
                                printed = "Y",
                                offset = 0,
                                limit = 50
                            };
                            var macSNResult = new QueryMacSNRspParas();
                            if (!calrebexWifi.JDRegister(queryMacSN, ref macSNResult, out retMsg))
                                return false;

                            SendAuthProgress(AuthMsgCode.GetKeyOK, 22);

                            var jdKEY = string.Empty;
                            if (!calrebexWifi.GetJDkey(ref jdKEY, out retMsg))
                                return false;

                            SendAuthProgress(AuthMsgCode.ReadJDKeyOK, 25);

                            // As in Auth, only the first returned entry's jdSecretKey is compared.
                            if (jdKEY != macSNResult.result.datas[0].jdSecretKey)
                                return ReturnMessage(AuthMsgCode.JDKeyCompareFail, out retMsg, false, "");

                            //如果只有京东数据校验，不进行下面校验
                            if (authInfo.m_tokenInfo.result.cloudCapabilityList.Count == 1)
                            {
                                // With capability 2 as the only capability, the data-key
                                // comparison is the whole second check and the rest is skipped.
                                return ReturnMessage(CommonMsgCode.AuthOK, out retMsg, false, "");
                            }
                        }
                    }
                }

                //MAC号处理
                var macresult = new GetMacAndMuidRsp();

                //添加CAT.1非授权MAC读取
                bool readMacSwitch = (authInfo.m_tokenInfo.result.type.ToLower().Contains("nb") || authInfo.m_tokenInfo.result.type.ToLower().Contains("gprs")) ? false : true;
                if (authInfo.m_tokenInfo.result.type.ToLower().Contains("cat1"))
                {
                    if (authInfo.m_tokenInfo.result.componentPropertyList?.Find(p => p.propertyKey == "readMac")?.propertyValue == "1")
                    {
                        readMacSwitch = false;
                    }
                }

                if (readMacSwitch)
                {
                    // The MAC is only read here. The comparison happens inside KeyCheck, which
                    // receives macresult.
                    if (!calrebexWifi.GetMacAndMuid(ref macresult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadMacMuidOK, 30);
                }

                //回读授权是否有效
                logEncrypt = true;
                var configRsp = new ConfigInfoReqAndRsp();
                // The config read-back runs with logEncrypt on. configRsp.Uuid stands in for the
                // registration UUID in the token-mode HomeKit and matter lookups below.
                if (!calrebexWifi.GetConfig(ref configRsp, authInfo.m_tokenInfo.result.productId, out retMsg))
                    return false;

                SendAuthProgress(AuthMsgCode.ReadConfigOK, 40);
                logEncrypt = false;

                //回读 homekit处理
                var HomeKitInfoResult = new GetHomeKitDataRsp();
                var setHomekitAtokenReq = new SetHomekitAtokenReq();
                // Token mode looks HomeKit data up by the UUID read from the module instead of a
                // registration response.
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref HomeKitInfoResult, out retMsg))
                            return false;
                    }
                    else
                    {
                        if (!CalrebexCloudHelp.GetHomekitByUuid(configRsp.Uuid, ref HomeKitInfoResult, out retMsg))
                            return false;
                    }

                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 42);

                    // The read-back compares the module against the fetched HomeKit data.
                    var hk = HomeKitInfoResult.result;
                    setHomekitAtokenReq = new SetHomekitAtokenReq { AccessoryName = hk.accessoryName, Manufacture = hk.manufacture, Model = hk.model, Sn = authInfo.cloudAuthReq.sn, Auuid = hk.auuid, Atoken = hk.atoken,
                        SetupCode = hk.setupCode, SetupId = hk.setupId, SetupSalt = hk.setupSalt, SetupVerify = hk.setupVerify, ProductData = hk.productData };
                    // A mismatch with the fetched data fails the second check.
                    if (!calrebexWifi.ReadHomekit(setHomekitAtokenReq, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 45);
                }

                //无感配网
                var GetInductiveInfoResult = new GetNonInductiveInfoRsp();
                if (authInfo.m_tokenInfo.result.instructions.Contains("non_inductive_dist_network"))
                {
                    // The non-inductive data is fetched by order code and SN and compared with the
                    // module.
                    if (!calrebexWifi.GetInductiveInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref GetInductiveInfoResult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.GetInductiveOK, 52);

                    if (!calrebexWifi.GetInductive(GetInductiveInfoResult, out retMsg))
                        return false;

                    SendAuthProgress(AuthMsgCode.ReadInductiveOK, 55);
                }

                //回读数据校验
                if (!calrebexWifi.KeyCheck(enterTestModeResult, authInfo.m_tokenInfo.result.productionId, configRsp, macresult, out retMsg, ""))
                    return false;

                // KeyCheck runs with an empty PSK key, since no resource assignment happens in
                // this path.
                SendAuthProgress(AuthMsgCode.KeyCheckOK, 60);

                //如果是matter则tokenId获取到SN
                if (!isOrderAuth && authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    //开启matter时无sn,通过uuid反查sn
                    var serialNumberResult = new GetFFSTokenRsp();
                    // In token mode with matter, the SN is recovered from the module UUID and
                    // stored into authInfo.cloudAuthReq.sn, which changes the caller's object
                    // before the cloud check reads it.
                    if (!CalrebexCloudHelp.UuidGetSn_Token(configRsp.Uuid, ref serialNumberResult, out retMsg))
                        return false;
                    authInfo.cloudAuthReq.sn = serialNumberResult.result.serialNumber;
                }
                //云端二次校验
                if (isOrderAuth)
                {
                    // The order-side second check is passed an empty chip id.
                    if (!calrebexWifi.CloudSecondCheckWithChipId(enterTestModeResult, configRsp, macresult, authInfo, "", out successAmount, out retMsg))
                        return false;
                }
                else
                {
                    if (!calrebexWifi.TokenCloudSecondCheck(enterTestModeResult, configRsp, macresult, authInfo, out successAmount, out retMsg))
                        return false;
                }

                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);

                // This value stops finally from writing the log for a successful second check.
                code = CommonMsgCode.SecondCheckOK;
                return true;
            }
            catch (Exception ex)
            {
                // The exception is appended to logData with the port and system time and written
                // at once. The returned detail adds the baud rate, the port and the serialized
                // authInfo to the exception text.
                logData = logData + "[" + port + ":" + AuthLogHelper.GetSystemTime() + "] 授权异常：" + ex.Message + "+ \r\n";

                AuthLogHelper.Write(logData);
                return ReturnMessage(-1, out retMsg, false, ex.Message + baudRate + port + JsonConvert.SerializeObject(authInfo));

            }
            finally
            {
                // Any result other than SecondCheckOK, including the earlier failure returns, is
                // reported through SendMessageProgress.
                if (retMsg != null && retMsg.Code != CommonMsgCode.SecondCheckOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                //串口关闭
                m_server?.Stop();

                // On success the log is not written here; on failure logEncrypt is cleared first.
                if (code != CommonMsgCode.SecondCheckOK)
                {
                    logEncrypt = false;
                    AuthLogHelper.Write(logData);
                }
            }
        }

        /// <summary>
        /// Two nulls count as equal and one null as unequal. Otherwise the objects are equal only
        /// when Json.NET serializes both to the same text, so any differing field, for example
        /// url0, makes them unequal.
        /// </summary>
        private bool RegisterCenterEquals(DeviceAuthResAssignPskRegisterCenter a, DeviceAuthResAssignPskRegisterCenter b)
        {
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            if (JsonConvert.SerializeObject(a) != JsonConvert.SerializeObject(b))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The reset sequence depends on the chip name; every check ignores case. Any other chip
        /// uses the base ResetModel.
        /// </summary>
        private void HardReset(string modelChip)
        {
            // The first matching branch wins and every match is a lowercase substring test. For
            // example, "ECR6600-TS2D" takes the first branch, while "ECR6600-T3" contains no
            // "ts2d" and falls through to ResetModel.
            if (modelChip.ToLower().Contains("ecr6600-ts2d"))
            {
                ResetECR6600Model(m_server);
            }
            else if (modelChip.ToLower().Contains("bl608"))
            {
                ResetBL608(m_server);
            }
            else if (modelChip.ToLower().Contains("rtl8711") || modelChip.ToLower().Contains("rtl8710") || modelChip.ToLower().Contains("rtl8196") || modelChip.ToLower().Contains("rtl8720"))
            {
                // Four RTL families use the server's own ModuleReset instead of the signal-line
                // sequences.
                ResetRtlModel();
            }
            else
            {
                ResetModel(m_server);
            }

        }

        /// <summary>
        /// Static, so the signal-line resets of every instance share it and the ECR6600 and BL608
        /// sequences never overlap across ports. The RTL and base resets do not use it.
        /// </summary>
        private static readonly object resetLock = new object();
        /// <summary>
        /// Drives the Luat_Close and FW_Prog lines through the port's IComPortSignal extension with
        /// 100 ms pauses, about 400 ms in all while holding the lock, and ends with Luat_Close low.
        /// Any exception is swallowed.
        /// </summary>
        private void ResetECR6600Model<T>(T obj) where T : class, ICommunicationServer, new()
        {
            try
            {
                lock (resetLock)
                {
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Luat_Close, false);//掉电,电平低
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.FW_Prog, true);//FW_Prog 拉高
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Luat_Close, true);//开机电平拉高
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.FW_Prog, false);//FW_Prog 拉低
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.Luat_Close, false);//掉电,电平低
                }

            }
            catch (Exception)
            {
                //没有硬件复位继续,不调用基类给出的复位接口
            }
        }


        private void ResetBL608<T>(T obj) where T : class, ICommunicationServer, new()
        {
            try
            {
                lock (resetLock)
                {
                    // Pulses FW_Prog high, low and high again with 100 ms pauses while holding the
                    // shared lock. Any exception is swallowed, so the run goes on to test-mode
                    // entry.
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.FW_Prog, true);//FW_Prog 拉高
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.FW_Prog, false);//FW_Prog 拉低
                    Thread.Sleep(100);
                    obj.GetConnectExtensions<IComPortSignal>().SetSignal(SignalType.FW_Prog, true);//FW_Prog 拉高
                }

            }
            catch (Exception)
            {
                //没有硬件复位继续,不调用基类给出的复位接口
            }
        }

        private void ResetRtlModel()
        {
            // Passes fixed arguments 1, 20 and 300 to ModuleReset. With no lock and no catch here,
            // an exception reaches the calling method's catch.
            this.m_server.ModuleReset(1, 20, 300);
        }
    }
}
