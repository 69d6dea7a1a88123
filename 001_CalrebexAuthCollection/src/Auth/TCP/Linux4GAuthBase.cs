/*
 * Runs authorization for a 4G Linux module over a TCP link to a local communication server. Auth
 * checks the input and the token, puts the firmware in test mode, then writes and reads back each
 * item the token asks for. These include FFS data, country code, config file, boot picture,
 * firmware key, extra instruction data, the cloud-assigned MAC, HomeKit, Matter certificates, keys
 * and the local signature, before a final cloud check. AuthSecondCheck only reads back an
 * authorized device and checks it against the cloud. The isOrderAuth flag chooses between
 * order-based and token-based cloud calls at every cloud step. Each call builds a new
 * LinuxComServer_4G in m_server and wraps it in a LinuxAuthBll; the finally block stops the server
 * and writes the collected log.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Auth.AuthBLL;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.CloudModel;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.AuthCollection.Server.TCP;
using Calrebex.Model;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.TCP
{
    /// <summary>
    /// Firmware steps go through LinuxAuthBll on m_server, and cloud steps go through
    /// CalrebexCloudHelp or the bll. Progress goes to the UI as a message code plus a percentage.
    /// </summary>
    public class Linux4GAuthBase : TcpAuthBase
    {
        /// <summary>
        /// True selects the order-based cloud calls (CloudAuthCheck, Register, GetHomekit,
        /// CheckHomekit, CloudCheck, GetMacSn); false selects the token variants (RegisterToken,
        /// GetHomekitByUuid, CheckHomekitToken, CloudCheckToken). Nothing in this class sets it, so
        /// it stays false unless a constructor or caller sets it.
        /// </summary>
        public bool isOrderAuth { get; set; }

        /// <summary>
        /// Replaced on every Auth or AuthSecondCheck call and stopped in that call's finally block,
        /// so a server never outlives its run.
        /// </summary>
        public LinuxComServer_4G m_server { get; set; }

        /// <summary>
        /// Instruction names this authorizer can handle. Both entry points pass this list to
        /// CheckInstructions together with the token's instructions, and a mismatch ends the run
        /// with DismatchInstruction before any device contact.
        /// </summary>
        public List<string> LinuxInstruction = new List<string> {
            "firmware_config",
            "country_code",
            "homekit",
            "ffs",
            "boot_pic",
            "matter",
            "avb_key"
        };

        /// <summary>
        /// Reused across runs; only Mac and Uuid are set before each SendAuthData, so other fields
        /// keep whatever they held before.
        /// </summary>
        private AuthDataRsp authData = new AuthDataRsp();

        /// <summary>
        /// Order matters: registration must come before the MAC correction, HomeKit, Matter and
        /// config steps, because they use the uuid, mac, accessKey and pskKey it returns. Each
        /// failing step returns false with retMsg filled by the bll or cloud helper. successAmount
        /// is only set by the final cloud check.
        /// </summary>
        public override bool Auth(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            // retMsg is preset to a failure code so that early returns and the finally block
            // always see a non-null, non-OK result.
            retMsg = new AuthResultModel { Code = -1 };
            var productModel = authInfo.m_tokenInfo.result.moduleModelChip;
            int code = CommonMsgCode.AuthStart;
            try
            {
                // Host, port and request fields are checked before any cloud or device traffic;
                // the failing check's code is returned as the result.
                if (!InputCheck(hostName, port, authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg, false);
                }
                //检查云端数据
                if (isOrderAuth)
                {
                    // Only order mode checks the cloud data up front; token mode goes straight to
                    // the instruction check.
                    if (!CloudAuthCheck(authInfo, out code))
                    {
                        return ReturnMessage(code, out retMsg, false);
                    }
                }

                if (!CheckInstructions(LinuxInstruction, authInfo.m_tokenInfo.result.instructions, out string msg))
                {
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, msg);
                }

                //创建通用Socket服务器
                var sb = HostPortConnect("127.0.0.1", port);
                m_server = sb.Build<LinuxComServer_4G>();
                // The handler is assigned before any command is sent, so the server has it from
                // the first exchange.
                m_server.Linux4GHandler = authInfo.Linux4GHandler;
                // Every server log line goes to the UI and is also added to logData, which the
                // finally block writes with AuthLogHelper.
                m_server.ServerLogEvent += (object sender, ComLogInfo arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, hostName, arg);
                };
                // Every firmware command below goes through this bll over m_server.
                var bll = new LinuxAuthBll(m_server);

                // Stays empty and is only passed to GetFFSInfo.
                string CertPwd = string.Empty;

                // Filled by EnterTestMode. Its WriteFirmwareKey, HomekitType, LocalAuthSign and
                // WritePskKey values, reported by the firmware, decide which later steps run.
                LinuxEnterTestModeRsp LinuxEnterTestModeRsp = new LinuxEnterTestModeRsp();

                //进入测试模式
                if (!bll.EnterTestMode(ref LinuxEnterTestModeRsp, authInfo.authConfig.LinuxConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    return false;
                }
                // The second argument is the progress percentage shown to the user.
                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 10);

                // The three FFS steps must run in this order. GetFFSInfo fills fFSInfo,
                // WriteFFSInfo writes it, and CheckCRCFFSInfo checks the device against that same
                // object.
                if (authInfo.m_tokenInfo.result.instructions.Contains("ffs"))
                {
                    GetFFSInfoRsp getFFSInfo = new GetFFSInfoRsp();
                    FFSInfoReq fFSInfo = new FFSInfoReq();
                    if (!bll.GetFFSInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, CertPwd, ref getFFSInfo, ref fFSInfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.CheckFfsInfoOk, 10);

                    if (!bll.WriteFFSInfo(fFSInfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteFfsOK, 12);

                    if (!bll.CheckCRCFFSInfo(fFSInfo, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.FfsCrcCheckOK, 15);
                }

                //读取MAC地址
                string productMac = string.Empty;
                // productMac holds the firmware's MAC. It is sent with registration and then
                // compared with the MAC the cloud assigns.
                bll.ReadMasterMAC(ref productMac, out retMsg);
                SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 18 );

                // Runs only when the token carries a country code. It writes the code, then reads
                // it back and compares it with the same value.
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    //写入国家2字码
                    if (!bll.WriteCountCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 20);

                    //读取、校验国家码
                    if (!bll.ReadCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }

                //下载并写入配置文件
                if (authInfo.m_tokenInfo.result.instructions.Contains("firmware_config"))
                {
                    // DownLoadConfigFile supplies the local path of the OEM config, and
                    // WriteOemFile writes it using the json2binPath from authInfo.
                    if (!DownLoadConfigFile(authInfo, out string oemPath, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.DownConfFileOK, 30);

                    if (!bll.WriteOemFile(oemPath, authInfo.json2binPath, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 35);
                }

                //下载并写入开机图片
                if (authInfo.m_tokenInfo.result.instructions.Contains("boot_pic"))
                {
                    // Progress is sent before the download so the UI shows activity while it runs.
                    // The token id and URL come from the token, and the downloaded file's path
                    // goes to WriteBootPicture.
                    SendAuthProgress(AuthMsgCode.DownloadingBootPicture, 40);
                    if (!bll.DownLoadBootPicture(authInfo.m_tokenInfo.result.id, authInfo.m_tokenInfo.result.bootPictureUrl, out string bootPicturePath, out retMsg))
                    {
                        return false;
                    }

                    SendAuthProgress(AuthMsgCode.WritingBootPicture, 45);
                    if (!bll.WriteBootPicture(bootPicturePath, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteBootPictureOK, 50);
                }

                //写入固键并校验
                if (!string.IsNullOrEmpty(LinuxEnterTestModeRsp.WriteFirmwareKey))
                {
                    // Whether this runs depends on the firmware's test-mode reply, but the key
                    // written and then read back for comparison comes from the token.
                    if (!bll.WriteFirmwareKey(authInfo.m_tokenInfo.result.firmwareKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteFirmKeyOK, 55); ;

                    if (!bll.ReadFirmwareKey(authInfo.m_tokenInfo.result.firmwareKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadFirmKeyOK, 60);
                }

                //电池检测信息
                foreach (InstructionModel item in authInfo.m_tokenInfo.result.instructionsV2)
                {
                    // Each instructionsV2 entry whose code matches one of the two fixed codes has
                    // its extConfig written and then read back. An empty extConfig stops the run
                    // after a progress message. An entry matching neither code is skipped, and a
                    // repeated entry is processed again.
                    if (item.code == "tyabijcj5y")
                    {
                        if (string.IsNullOrEmpty(item.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.BatteryInfoEmpty, 60);
                            return false;
                        }
                        if (!bll.WriteBatteryInfo(item.extConfig, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteBatteryInfoOK, 60);
                        if (!bll.ReadBatteryInfo(item.extConfig, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadBatteryInfoOK, 60);
                    }
                    if (item.code == "tyabi3amjj")
                    {
                        if (string.IsNullOrEmpty(item.extConfig))
                        {
                            SendAuthProgress(AuthMsgCode.UrlAndConfigEmpty, 60);
                            return false;
                        }
                        if (!bll.WriteUrlAndConfigInfo(item.extConfig, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteUrlAndConfigOk, 60);
                        if (!bll.ReadUrlAndConfigInfo(item.extConfig, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadUrlAndConfigOk, 60);
                    }
                }

                //云端获取授权信息
                CloudAuthRspModel cloudAuthRsp = new CloudAuthRspModel();
                if (isOrderAuth)
                {
                    // Both calls fill cloudAuthRsp. Its mac, uuid, accessKey and pskKey are used
                    // by every later step, so this must precede them.
                    if (!bll.Register(authInfo, productMac, ref cloudAuthRsp, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!bll.RegisterToken(authInfo, productMac, ref cloudAuthRsp, out retMsg))
                    {
                        return false;
                    }
                }
                
                SendAuthProgress(AuthMsgCode.RegisterOK, 65);

                //如果取到的MAC与固件读取的不同，则需要回刷
                if (cloudAuthRsp.result.mac != productMac)
                {
                    // When the cloud assigns a different MAC, it is written to the firmware and
                    // read back. For example, if the firmware reads MAC A and the cloud returns
                    // MAC B, B is written; if the readback is still not B, the run fails with both
                    // values in the detail text.
                    if (!bll.WriteMasterMAC(cloudAuthRsp.result.mac, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteMasterMacOK, 66);

                    //重新读取Mac地址
                    if (!bll.ReadMasterMAC(ref productMac, out retMsg))
                    {
                        return false;
                    }

                    if (productMac != cloudAuthRsp.result.mac)
                    {
                        return ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, false, $"{CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_Mismatch)}:写入的主MAC值是{cloudAuthRsp.result.mac}，固件读取的主MAC值是{productMac}");
                    }

                    SendAuthProgress(AuthMsgCode.ReadMasterMacOK, 68);
                }

                //针对HomeKit产品的特殊处理
                if (authInfo.m_tokenInfo.result.instructions.Contains("homekit"))
                {
                    // The token and the firmware must agree. With the homekit instruction, the
                    // firmware must report HomekitType "1" or "2"; without it (see the else
                    // branch), either of those types fails the run.
                    if (LinuxEnterTestModeRsp.HomekitType != "1" && LinuxEnterTestModeRsp.HomekitType != "2")
                    {
                        return ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomekitSupportNoMatch_Firm));
                    }

                    GetHomeKitDataRsp cHomekitRsp = new GetHomeKitDataRsp();
                    WriteHomekitAtokenReq writeHomekitAtokenReq = new WriteHomekitAtokenReq();

                    //获取云端HomeKit信息
                    if (isOrderAuth)
                    {
                        // Order mode looks up HomeKit data by serial number. Token mode looks it
                        // up by the uuid returned from registration.
                        if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref cHomekitRsp, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!CalrebexCloudHelp.GetHomekitByUuid(cloudAuthRsp.result.uuid, ref cHomekitRsp, out retMsg))
                        {
                            return false;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 21);

                    // WriteHomekitAtoken fills writeHomekitAtokenReq with what it sent, and
                    // ReadHomekitAtokenAndCheck compares the device's readback against that
                    // request.
                    if (!bll.WriteHomekitAtoken(cHomekitRsp, authInfo.cloudAuthReq.sn, ref writeHomekitAtokenReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteHomeKitOK, 22);

                    if (!bll.ReadHomekitAtokenAndCheck(writeHomekitAtokenReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 22);

                    // Only type "2" firmware also receives the HomeKit file.
                    if ((LinuxEnterTestModeRsp.HomekitType == "2"))
                    {
                        if (!bll.WriteHomekitFile(cHomekitRsp, authInfo.cloudAuthReq.sn, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.WriteHomekitFileOK, 24);
                    }

                    // Reports the auuid and atoken as used by this serial number. Token mode also
                    // adds the registration uuid and calls the token variant.
                    var reportHomekitDataUsedReq = new ReportHomekitDataUsedReq
                    {
                        sn = authInfo.cloudAuthReq.sn,
                        auuid = cHomekitRsp.result.auuid,
                        atoken = cHomekitRsp.result.atoken
                    };

                    if (isOrderAuth)
                    {
                        if (!CalrebexCloudHelp.CheckHomekit(reportHomekitDataUsedReq, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        reportHomekitDataUsedReq.uuid = cloudAuthRsp.result.uuid;
                        if (!CalrebexCloudHelp.CheckHomekitToken(reportHomekitDataUsedReq, out retMsg))
                        {
                            return false;
                        }
                    }

                    SendAuthProgress(AuthMsgCode.CheckHomeKitOK, 25);
                }
                else
                {
                    if (LinuxEnterTestModeRsp.HomekitType == "1" || LinuxEnterTestModeRsp.HomekitType == "2")
                    {
                        return ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomekitSupportNoMatch_Token));
                    }
                }

                //Matter产品预授权
                if (authInfo.m_tokenInfo.result.instructions.Contains("matter"))
                {
                    // Matter sequence: read the device's public key, then ask the cloud for
                    // resources using that key, the token id and the registration uuid. The DAC
                    // and PAI certificates are written with their CRC32 values, followed by the
                    // resource bundle.
                    PublicKeyRsp publicKeyRsp = new PublicKeyRsp();
                    if (!bll.GetMatterKeySL(SetCertificateTypeEnum.publicKeyMatter, ref publicKeyRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadPublicKeyOK, 70);

                    DeviceAuthResAssignRsp deviceAuthResAssign = new DeviceAuthResAssignRsp();
                    DeviceAuthResAssignReq deviceAuthResAssignReq = new DeviceAuthResAssignReq();
                    deviceAuthResAssignReq.tokenId = authInfo.m_tokenInfo.result.id;
                    deviceAuthResAssignReq.uuid = cloudAuthRsp.result.uuid;
                    if (!CalrebexCloudHelp.GetDeviceAuthResAssign(-1, deviceAuthResAssignReq, publicKeyRsp, ref deviceAuthResAssign, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetResAssignOK, 72);

                    //写入DAC证书及CRC
                    if (!bll.WriteCertificate(SetCertificateTypeEnum.matterDacCrt, deviceAuthResAssign?.result?.matter_resource.dacCrt, deviceAuthResAssign.result.matter_resource.crc32DacCrt, out string dacInfo))
                    {
                        return ReturnMessage(AuthMsgCode.WriteDACCrtFail, out retMsg, false, dacInfo);
                    }                    
                    SendAuthProgress(AuthMsgCode.WriteDACCrtOK, 75);

                    //写入PAI证书及CRC
                    if (!bll.WriteCertificate(SetCertificateTypeEnum.matterPaiCrt, deviceAuthResAssign.result.matter_resource.paiCrt, deviceAuthResAssign.result.matter_resource.crc32PaiCrt, out string paiInfo))
                    {
                        return ReturnMessage(AuthMsgCode.WritePAICrtFail, out retMsg, false, paiInfo);
                    }
                    SendAuthProgress(AuthMsgCode.WritePAICrtOK, 79);

                    //写入Matter资源信息
                    if (!bll.WriteMatterResource(SetCertificateTypeEnum.matterResource, deviceAuthResAssign?.result?.matter_resource, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteMatterResOK, 80);
                }

                //固件写入配置（同时写入AuthKey、UUID、PSK ）
                logEncrypt = true;
                // logEncrypt is set true just before this block and false after the readback. The
                // finally block clears it again, so an early return inside does not leave it set.
                var cConfigKey = new WriteConfigInfoReq
                {
                    AuthKey = cloudAuthRsp.result.accessKey,
                    UUID = cloudAuthRsp.result.uuid,
                    IsProductionTest = authInfo.m_tokenInfo.result.test,
                    ApSSID = authInfo.m_tokenInfo.result.wifiHotspotName,
                    ApPWD = authInfo.m_tokenInfo.result.wifiPassword,
                    PskKey = cloudAuthRsp.result.pskKey
                };
                // PID is only set when the token carries a productId; otherwise it keeps its
                // default.
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.productId))
                {
                    cConfigKey.PID = authInfo.m_tokenInfo.result.productId;
                }
                if (!bll.WriteConfigInfo(cConfigKey, out retMsg))
                {
                    return false;
                }
                // ReadConfigInfo compares the device against cConfigKey. Its readConfigInfoRsp is
                // then the source of UUID and PskKey for KeyCheck and the final cloud check.
                SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 82);
                //回读对比
                if (!bll.ReadConfigInfo(cConfigKey, out ReadConfigInfoRsp readConfigInfoRsp, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 85);
                logEncrypt = false;

                //固件中验证本地签名消息
                if (LinuxEnterTestModeRsp.LocalAuthSign)
                {
                    // Local signing runs only when the firmware asks for it. The steps are: read
                    // the hash from the firmware, get the signed certificate from the cloud for
                    // that hash, write it, then read the firmware's verification result.
                    if (!bll.ReadLocalSignHash(out string fromFirmLocalSignHash, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignHashOK, 88);

                    DeviceAuthResAssignRsp deviceLocalSignMessRsp = new DeviceAuthResAssignRsp();
                    if (!CalrebexCloudHelp.GetDeviceLocalSignfAssign(cloudAuthRsp.result.uuid, authInfo.m_tokenInfo.result.id, fromFirmLocalSignHash, ref deviceLocalSignMessRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetLocalSignResOK, 88);
                    // One JSON string serves as both the written payload and the CRC32 input, so
                    // the checksum matches exactly what is sent.
                    string localKey = JsonConvert.SerializeObject(deviceLocalSignMessRsp.result.local_certificate);

                    string WriteLocalSignResOK = String.Empty;
                    if (!bll.WriteCertificate(SetCertificateTypeEnum.localAuthSignMessage, localKey, FileToCRC32.GetCRC32(localKey), out WriteLocalSignResOK))
                    {
                        return ReturnMessage(AuthMsgCode.WriteLocalSignResFail, out retMsg, false, WriteLocalSignResOK);
                    }
                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 88);

                    //固件中验证本地签名结果
                    if (!bll.ReadLocalSignResult(out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteLocalSignResOK, 88);

                }

                //检查密钥下载的有效性
                if (LinuxEnterTestModeRsp.WritePskKey)
                {
                    // Checks the UUID and PskKey read back from the firmware, not the values from
                    // the cloud.
                    if (!bll.KeyCheck(readConfigInfoRsp.UUID, readConfigInfoRsp.PskKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.KeyCheckOK, 90);
                }

                //授权后台信息检查
                if (isOrderAuth)
                {
                    // The cloud check sets successAmount; on every earlier failure it stays 0.
                    if (!bll.CloudCheck(productMac, authInfo, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!bll.CloudCheckToken(productMac, authInfo.cloudAuthReq, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }

                // Reports the cloud-assigned MAC and UUID; after the correction above, these match
                // the firmware.
                authData.Mac = cloudAuthRsp.result.mac;
                authData.Uuid = cloudAuthRsp.result.uuid;
                SendAuthData(authData);

                SendAuthProgress(CommonMsgCode.AuthOK, 100);
                code = CommonMsgCode.AuthOK;
                return true;

            }
            catch (Exception ex)
            {
                // Any exception becomes code -1 with the exception message as detail.
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // Sends the failure description unless retMsg carries AuthOK.
                if (retMsg != null && retMsg.Code != CommonMsgCode.AuthOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                }
                // Null-conditional because, on a fresh instance, a run can fail before any server
                // is built.
                m_server?.Stop();
                logEncrypt = false;
                // The log is written after every outcome, success or failure.
                AuthLogHelper.Write(logData);
            }
        }
        /// <summary>
        /// Writes nothing to the device. It enters test mode, checks the country code, reads the
        /// config, checks the key, gets the MAC and runs the cloud second check, using the same
        /// preconditions and cleanup as Auth.
        /// </summary>
        public override bool AuthSecondCheck(string hostName, int port, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = new AuthResultModel { Code = -1 };
            var productModel = authInfo.m_tokenInfo.result.moduleModelChip;
            int code = CommonMsgCode.StartSecondCheck;
            try
            {
                if (!InputCheck(hostName, port, authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg, false);
                }
                //检查云端数据
                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code))
                    {
                        return ReturnMessage(code, out retMsg, false);
                    }
                }

                if (!CheckInstructions(LinuxInstruction, authInfo.m_tokenInfo.result.instructions, out string msg))
                {
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, msg);
                }

                //创建通用Socket服务器
                var sb = HostPortConnect("127.0.0.1", port);
                m_server = sb.Build<LinuxComServer_4G>();
                m_server.Linux4GHandler = authInfo.Linux4GHandler;
                m_server.ServerLogEvent += (object sender, ComLogInfo arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, hostName, arg);
                };
                var bll = new LinuxAuthBll(m_server);

                //进入测试模式
                LinuxEnterTestModeRsp LinuxEnterTestModeRsp = new LinuxEnterTestModeRsp();
                if (!bll.EnterTestMode(ref LinuxEnterTestModeRsp, authInfo.authConfig.LinuxConfig.EnterTestConfig.sendRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.LinuxConfig.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 10);

                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    //读取、校验国家码
                    if (!bll.ReadCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 20);
                }

                //固件读取配置
                logEncrypt = true;
                // This overload only reads the config; it takes no expected values to compare
                // against.
                if (!bll.ReadConfigInfo(out ReadConfigInfoRsp readConfigInfoRsp, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.ReadAuzkeyOK, 45);
                logEncrypt = false;

                //检查密钥下载的有效性
                if (LinuxEnterTestModeRsp.WritePskKey)
                {
                    if (!bll.KeyCheck(readConfigInfoRsp.UUID, readConfigInfoRsp.PskKey, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.KeyCheckOK, 50);
                }

                //读取MAC地址
                string productMac = "";
                if (isOrderAuth)
                {
                    // Order mode takes the MAC from the cloud record for this serial number,
                    // limited to one record. It uses the first comma-separated MAC: "m1,m2" gives
                    // m1. An empty datas list throws at datas[0], and the catch turns that into
                    // code -1.
                    QueryMacSNReqParas_2 queryMacSNReqParas_2 = new QueryMacSNReqParas_2
                    {
                        orderCode = authInfo.orderCode,
                        tokenId = authInfo.m_tokenInfo.result.id,
                        keyType = "sn",
                        key = authInfo.cloudAuthReq.sn,
                        limit = 1,
                        printed = ""
                    };
                    if (!CalrebexCloudHelp.GetMacSn(queryMacSNReqParas_2, out QueryMacSNRspParas_2 queryMacsnReq, out retMsg))
                    {
                        return false;
                    }
                    var macArr = queryMacsnReq.result.datas[0].mac.Split(',');
                    if (macArr.Length == 0)
                    {
                        return ReturnMessage(AuthMsgCode.GetMacFail, out retMsg, false, "云端查询到的MAC为空");
                    }
                    productMac = macArr[0];
                }
                else
                {
                    // Token mode reads the MAC from the firmware instead.
                    if (!bll.ReadMasterMAC(ref productMac, out retMsg))
                    {
                        return false;
                    }
                }

                SendAuthProgress(AuthMsgCode.GetMacOK, 80);


                //授权后台信息二检
                if (isOrderAuth)
                {
                    // Either variant sets successAmount from the cloud's second check.
                    if (!bll.CloudSecondCheck(productMac, authInfo, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!bll.CloudSecondCheckToken(productMac, authInfo.cloudAuthReq, readConfigInfoRsp, out successAmount, out retMsg))
                    {
                        return false;
                    }
                }
                // Reports the selected MAC and the UUID read back from the firmware.
                authData.Mac = productMac;
                authData.Uuid = readConfigInfoRsp.UUID;
                SendAuthData(authData);
                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);
                code = CommonMsgCode.SecondCheckOK;
                return true;

            }
            catch (Exception ex)
            {
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // The success code here is SecondCheckOK rather than AuthOK.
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

    /// <summary>
    /// Sets token mode: isOrderAuth is false, and LinuxInstruction is replaced with a list that has
    /// the same names as the list above except ffs.
    /// </summary>
    public class LinuxTokenAuth : LinuxAuthBase
    {
        public LinuxTokenAuth()
        {
            isOrderAuth = false;
            LinuxInstruction = new List<string> {
            "country_code",
            "firmware_config",
            "boot_pic",
            "homekit",
            "avb_key",
            "matter"
        };
        }

    }

}
