/*
 * Runs the authorization of a Bluetooth module over a serial port, and a later cross-check of an
 * already authorized module. Each entry point builds a BleComServer from the port and baud rate
 * and drives a BleAuthBll through an ordered series of device commands and cloud calls. Flags
 * returned on entering test mode, the token's instruction codes and isOrderAuth decide which steps
 * run. Auth resets the module, writes identity, keys and cloud-supplied data, resets again, reads
 * the config back and asks the cloud to validate it. AuthSecondCheck re-reads and re-validates
 * instead of writing. Both share m_server, logData and logEncrypt, and stop the server in their
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calrebex.Module;
using Calrebex.Module.ProtocolServer.BleCom;

using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Auth.AuthBLL;

using ElleLin;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Enums;
using System.Threading;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    /// <summary>
    /// Serial-port authorizer for Bluetooth modules. Every call to Auth or AuthSecondCheck replaces
    /// m_server, so one instance serves one port at a time.
    /// </summary>
    public class BluetoothAuthBase : SerialPortAuthBase
    {
        #region 通用指令查询列表
        /// <summary>
        /// Instruction codes this flow knows how to handle. Auth passes this list to
        /// CheckInstructions together with the codes in the token's instructionsV2, and stops with
        /// DismatchInstruction when they don't match.
        /// </summary>
        public List<string> blueInstruction = new List<string>
        {
            "short_link","firmware_config","country_code","ffs_token","find_my","tyabixnwkd","ffs","tyabigf3dx","tyabixnwkd","homekit"
        };
        #endregion
        /// <summary>
        /// Selects the order-based flow or the token-based flow. The order flow adds a cloud
        /// permission check, a public MAC lookup, Register, HomeKit support and CloudCheck. The
        /// token flow uses TokenRegister and TokenCloudCheck and rejects HomeKit instructions.
        /// </summary>
        public bool isOrderAuth { get; set; }
        /// <summary>
        /// Filled with the cloud MAC and UUID at the end of a successful Auth and passed to
        /// SendAuthData. It is one instance per object, so a later call overwrites the earlier
        /// values.
        /// </summary>
        private AuthDataRsp authData = new AuthDataRsp();
        /// <summary>
        /// Built anew by each Auth or AuthSecondCheck call and stopped in that call's finally
        /// block.
        /// </summary>
        public BleComServer m_server { get; set; }
        /// <summary>
        /// 授权
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        /// <param name="authInfo"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public override bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // Auth returns true only after every selected step has passed: reset, test mode,
            // device writes, the second reset, the config readback and cloud validation. Any
            // failing step returns false, with retMsg set either by the BLL call or by
            // ReturnMessage. Progress goes out through SendAuthProgress as percentages rising from
            // 5 to 100.
            successAmount = 0;
            // Starts null, so the finally block reports a message only when some step,
            // ReturnMessage or the catch has set retMsg.
            retMsg = null;
            // Receives status codes from InputCheck, CloudAuthCheck and Reset. When one of those
            // fails, the code is passed straight to ReturnMessage.
            int code = CommonMsgCode.AuthStart;
            try
            {
                string CheckInstructMsg;

                // Validation runs before any connection is opened, so bad input fails without
                // touching the device.
                if (!InputCheck(port, authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg);
                }
                #region ------------ 判断是否有云端指令查询权限 --------------

                // Only order-based authorization asks the cloud for permission to query
                // instructions. The token flow skips this check.
                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code)) return ReturnMessage(code, out retMsg);
                }

                #endregion
                #region  ------------- 是否有匹配的指令判断 -----------------

                // Reads authInfo.m_tokenInfo.result directly, so a token without a result throws
                // here. The catch block then turns that into code -1.
                if (!CheckInstructions(blueInstruction, authInfo.m_tokenInfo.result.instructionsV2.Select(t => t.code).ToList(), out CheckInstructMsg))
                {
                    return ReturnMessage(CommonMsgCode.DismatchInstruction, out retMsg, false, CheckInstructMsg);
                }

                #endregion
                #region 新建连接

                // The builder comes from the port and baud rate. The server is built from it and
                // started, and after that every device command in this method goes through it.
                CommunicationServerBuilder communicationBuilder = SerialPortConnect(port, baudRate);

                m_server = communicationBuilder.Build<BleComServer>();

                m_server.Start();

                // Each log event is forwarded as progress and appended by GetPortLog to the shared
                // logData, which the finally block writes out.
                m_server.ServerLogEvent += ((object sender, Calrebex.Model.ComLogInfo arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                });
                #endregion

                // All device commands below go through mBll, which wraps the server that was just
                // started.
                BleAuthBll mBll = new BleAuthBll(m_server);
                EnterTestModeRsp testModeRsp = new EnterTestModeRsp();
                // When the caller already supplies an EnterTestModeRsp as the first ExternInfo
                // element, the first reset and the test-mode entry are skipped, and that
                // response's flags are reused. An element of another type makes the cast throw,
                // which ends in the catch with code -1.
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    testModeRsp = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    // A hardware reset through ResetModel reports no result here. Only the
                    // command-based Reset can fail, and its failure code is returned.
                    if (authInfo.authConfig.Bluetooth.useHardwareReset)
                    {
                        ResetModel(m_server);
                    }
                    else if (!mBll.Reset(out code))
                    {
                        return ReturnMessage(code, out retMsg);
                    }
                    // resetDelay is a pause in milliseconds before test mode is entered. A value
                    // of zero skips it.
                    if (authInfo.resetDelay != 0)
                    {
                        Thread.Sleep(authInfo.resetDelay);
                    }
                    // SwitchTestMode fills testModeRsp by ref. Its flags NeedWriteBtMac,
                    // NeedCertContent and NeedWriteCertificationSign steer the later steps. The
                    // retry counts and the interval come from EnterTestConfig.
                    if (!mBll.SwitchTestMode(ref testModeRsp,authInfo.authConfig.Bluetooth.EnterTestConfig.sendRetryTimes, authInfo.authConfig.Bluetooth.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.Bluetooth.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);

                }
                // Optional firmware fingerprint check against the token. The filled rsp is not
                // used afterwards.
                if (authInfo.authConfig.Bluetooth.getFirmwareFinger)
                {
                    GetMasterFirmwareFingerRsp rsp = new GetMasterFirmwareFingerRsp();
                    if (!mBll.FirmwareFingerprint(authInfo.m_tokenInfo, ref rsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.FingerprintOK, 10);
                }

                // The HID is a fresh Snowflake id turned into a string, so each run writes a new
                // value.
                GetEquipmentIdReq gidReq = new GetEquipmentIdReq();
                gidReq.Hid = new Helper.Snowflake().GetId().ToString();
                if (!mBll.WriteHid(gidReq, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.WriteHidOK, 15);
                // Matches on Contains, so any instruction code that includes this text triggers
                // the step. The config file is downloaded first and then sent to the module.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("firmware_config")))
                {
                    string filePath = string.Empty;
                    if (!DownLoadConfigFile(authInfo, out filePath, out retMsg))
                    {
                        return false;
                    }
                    if (!mBll.ParametricFileTransfer(filePath, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteOEMFileOK, 20);
                }

                // Exact match on homekit. The sequence is: fetch the data from the cloud by SN,
                // write it as JSON, read it back, then report it to the cloud with CheckHomekit.
                // In the token flow the instruction is rejected with NotSupportTokenHomkit.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(x => x.code == "homekit"))
                {
                    if (!isOrderAuth)
                        return ReturnMessage(AuthMsgCode.NotSupportTokenHomkit, out retMsg);
                    GetHomeKitDataRsp ghomekit = new GetHomeKitDataRsp();
                    Model.LinuxAuthModel.WriteHomekitAtokenReq writeHomekitAtokenReq = new Model.LinuxAuthModel.WriteHomekitAtokenReq();

                    if (!CalrebexCloudHelp.GetHomekit(authInfo.cloudAuthReq.sn, ref ghomekit, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetHomeKitSuccess, 21);
                    var sendmodel = new SendHomeKitDataModel()
                    {
                        AccessoryName = ghomekit.result.accessoryName,
                        Manufacture = ghomekit.result.manufacture,
                        Model = ghomekit.result.model,
                        Sn = authInfo.cloudAuthReq.sn,
                        Auuid = ghomekit.result.auuid,
                        Atoken = ghomekit.result.atoken,
                        SetupCode = ghomekit.result.setupCode,
                        SetupId = ghomekit.result.setupId
                    };

                    // The model goes out as JSON through DataWrite, with the literal "10" as the
                    // first argument. ReadHomekit then receives the same model object.
                    if (!mBll.DataWrite("10", JsonConvert.SerializeObject(sendmodel), out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteHomekitFileOK, 22);

                    if (!mBll.ReadHomekit(sendmodel, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadHomeKitOK, 23);

                    // The cloud report is reached only after both the device write and the
                    // readback have succeeded.
                    if (!CalrebexCloudHelp.CheckHomekit(new ReportHomekitDataUsedReq { sn = authInfo.cloudAuthReq.sn, auuid = ghomekit.result.auuid }, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.CheckHomeKitOK, 25);
                }

                // These locals are filled by whichever register branch runs and are read later.
                // btmacpublic goes to SetConfig and is compared with the MAC read back after the
                // second reset. bss feeds the BSS write.
                CloudAuthRspModel cloudAuthRsp = new CloudAuthRspModel();
                string btmacpublic = "";
                string macpublic = "";
                GetFFSInfoBySNRsp bss = new GetFFSInfoBySNRsp();
                GetFFSTokenRsp ffsinfo = new GetFFSTokenRsp();
                if (isOrderAuth)
                {
                    // For devices that need a Bluetooth MAC, the public MAC pair is fetched first.
                    // The non-Bluetooth MAC replaces cloudAuthReq.mac before Register.
                    if (testModeRsp.NeedWriteBtMac)
                    {
                        if (!mBll.GetPublicMAC(authInfo.m_tokenInfo.result.id, authInfo.cloudAuthReq.sn, ref btmacpublic, ref macpublic, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.GetPublicMacOK, 30);
                        authInfo.cloudAuthReq.mac = macpublic;
                    }

                    // Register fills cloudAuthRsp, whose uuid, mac and structMac drive the later
                    // steps.
                    if (!mBll.Register(authInfo, ref cloudAuthRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.RegisterOK, 50);
                }
                else
                {
                    // In the token flow, an ffs_token instruction fetches FFS data by token id.
                    // Its serial number overwrites cloudAuthReq.sn, and its BSS fields are copied
                    // into bss for the later write.
                    if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("ffs_token")))
                    {
                        if (!mBll.GetFFSInfo_Token(authInfo.m_tokenInfo.result.id, ref ffsinfo, out retMsg))
                        {
                            return false;
                        }
                        authInfo.cloudAuthReq.sn = ffsinfo.result?.serialNumber;
                        bss.result = new FFSPINResult();
                        bss.result.amazonUuid = ffsinfo.result.bssAmazonUuid;
                        bss.result.bssUuid = ffsinfo.result.bssUuid;
                    }
                    // In replacement mode with a non-empty existing MAC, that MAC is reused.
                    // Otherwise the fixed string "BC234C" is passed to TokenRegister.
                    string mac = (authInfo.IsReplacementMode && !string.IsNullOrEmpty(authInfo.cloudAuthReq.mac)) ? authInfo.cloudAuthReq.mac : "BC234C";
                    if (!mBll.TokenRegister(ref cloudAuthRsp, out retMsg, authInfo.cloudAuthReq.sftVersion, authInfo, authInfo.cloudAuthReq.sn, mac))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.RegisterOK, 50);
                }
                // When the cloud returns a structMac list, it overrides the MAC. A null or empty
                // list leaves the MAC from registration untouched.
                if (cloudAuthRsp?.result?.structMac != null && cloudAuthRsp?.result?.structMac?.Count > 0)
                {
                    if (testModeRsp.NeedWriteBtMac)
                    {
                        // Devices that need a Bluetooth MAC require exactly two entries. For
                        // example, with [{A, "Y"}, {B, "N"}], the request and response MAC become
                        // A and btmacpublic becomes B, replacing any value from GetPublicMAC. A
                        // count of 1 or 3 fails with Bt_CloudStructMacInsufficient.
                        if (cloudAuthRsp.result.structMac.Count == 2)
                        {
                            authInfo.cloudAuthReq.mac = cloudAuthRsp.result.structMac.Where(sm => sm.authMac == "Y").FirstOrDefault()?.mac;
                            cloudAuthRsp.result.mac = authInfo.cloudAuthReq.mac;
                            btmacpublic = cloudAuthRsp.result.structMac.Where(sm => sm.authMac =="N").FirstOrDefault()?.mac;
                        }
                        else
                        {
                            return ReturnMessage(AuthMsgCode.Bt_CloudStructMacInsufficient, out retMsg);
                        }
                    }
                    else
                    {
                        // Devices without a Bluetooth MAC reject a count of exactly two. Any other
                        // count needs a "Y" entry with a non-empty MAC: [{A, "Y"}] gives A, while
                        // [{A, "N"}] fails with Bt_NoAuthMacInstructMac.
                        if (cloudAuthRsp.result.structMac.Count == 2)
                        {
                            return ReturnMessage(AuthMsgCode.Bt_FirmwareSupportOnlyOneMac, out retMsg);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(cloudAuthRsp.result.structMac.Where(sm => sm.authMac == "Y").FirstOrDefault()?.mac))
                            {
                                authInfo.cloudAuthReq.mac = cloudAuthRsp.result.structMac.Where(sm => sm.authMac == "Y").FirstOrDefault()?.mac;
                                cloudAuthRsp.result.mac = authInfo.cloudAuthReq.mac;
                            }
                            else
                            {
                                return ReturnMessage(AuthMsgCode.Bt_NoAuthMacInstructMac, out retMsg);
                            }
                        }
                    }
                }
                // The short link is requested from the cloud using the registered uuid and the
                // token id, then written to the device.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("short_link")))
                {
                    ShortLinkByUuidReq mReq = new ShortLinkByUuidReq { uuid = cloudAuthRsp.result.uuid, tokenId = authInfo.m_tokenInfo.result.id };
                    ShortLinkByUuidRsp shortLinkByUuidRsp;
                    if (!mBll.GetCloudShortLink(mReq, out shortLinkByUuidRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetShortLinkOK, 52);
                    if (!mBll.SetShortUrl(shortLinkByUuidRsp, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteShortLinkOK, 55);
                }

                // logEncrypt is raised only while the key config is written. If SetConfig fails,
                // the early return leaves it raised, and the finally block lowers it.
                logEncrypt = true;
                // btmacpublic is still empty here unless a Bluetooth MAC was obtained from
                // GetPublicMAC or from structMac.
                if (!mBll.SetConfig(authInfo.m_tokenInfo, cloudAuthRsp,testModeRsp, out retMsg, btmacpublic))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 60);
                logEncrypt = false;

                // The certificate and private key are fetched by uuid and token id. Each is
                // written with its CRC32 only when it is non-empty, but both progress messages are
                // sent in either case.
                if(testModeRsp.NeedCertContent)
                {
                    DeviceCertificateByUuidRsp _rsp = new DeviceCertificateByUuidRsp();
                    if (!CalrebexCloudHelp.GetCertificateInfo(cloudAuthRsp.result.uuid,authInfo.m_tokenInfo.result.id, ref _rsp, out retMsg))
                    {
                        return false;
                    }

                    if (!string.IsNullOrEmpty(_rsp.result.certificateContent))
                    {
                        if (!mBll.WriteCertificate(_rsp.result.certificateContent, _rsp.result.crc32CertificateContent, out retMsg))
                        {
                            return false;
                        }
                    }
                    SendAuthProgress(AuthMsgCode.WriteCertificateOK, 61);

                    if (!string.IsNullOrEmpty(_rsp.result.privateKey))
                    {
                        // The private key write gets its own logEncrypt window, like the key
                        // config write.
                        logEncrypt = true;
                        if (!mBll.WritePrivateKey(_rsp.result.privateKey, _rsp.result.crc32PrivateKey, out retMsg))
                        {
                            return false;
                        }
                        logEncrypt = false;
                    }
                    SendAuthProgress(AuthMsgCode.WritePrivateKeyOK, 61);

                }



                // Find My data is fetched by SN in the order flow and by the registered uuid in
                // the token flow. It is then written, checked by CRC32 and confirmed with the
                // cloud. After that, the extConfig of the first tyabigf3dx instruction is written
                // as second data.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("find_my")))
                {
                    FindmyDataBySnRspParas mData = new FindmyDataBySnRspParas();
                    if (isOrderAuth)
                    {
                        if (!mBll.GetFindMy(authInfo.cloudAuthReq.sn, ref mData, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // The wrapper starts with mData's current result, is filled by
                        // GetFindMyByUuid, and its result is copied back. That lets both flows
                        // continue with mData.
                        FindmyDataByUuidRspParas uuidfindmy = new FindmyDataByUuidRspParas()
                        {
                           result = mData.result
                        };
                        if (!mBll.GetFindMyByUuid(cloudAuthRsp.result.uuid, ref uuidfindmy, out retMsg))
                        {
                            return false;
                        }
                        mData.result = uuidfindmy.result;
                    }
                    SendAuthProgress(AuthMsgCode.GetFindMyOK, 62);
                    var mSendModel = new SendFindMyDataModel()
                    {
                        Ppid = mData.result.ppid,
                        ProductNumber = mData.result.productNumber,
                        ProductData = mData.result.productData,
                        ProductGroup = mData.result.productGroup,
                        ServerEncryptionKey = mData.result.serverEncryptionKey,
                        SignatureVerificationKey = mData.result.signatureVerificationKey,
                        Uid = mData.result.uid,
                        Auuid = mData.result.auuid,
                        Atoken = mData.result.atoken
                    };

                    if (!mBll.FindMyNetDataWrite(mSendModel, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteFindMyOK, 63);

                    // The expected CRC32 is computed locally over the JSON serialization of
                    // mSendModel. That is the same object that was just written.
                    if (!mBll.ReadFindMy(FileToCRC32.GetCRC32(JsonConvert.SerializeObject(mSendModel)), out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadFindMyOK, 63);

                    if (isOrderAuth)
                    {
                        if (!mBll.CheckFindMy(authInfo.cloudAuthReq.sn, mData.result.auuid, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!mBll.CheckFindMyToken(cloudAuthRsp.result.uuid, mData.result.auuid, out retMsg))
                        {
                            return false;
                        }
                    }
                    SendAuthProgress(AuthMsgCode.CloudCheckFindMyOK, 64);
                    // Only the first tyabigf3dx instruction is processed, because of the break.
                    foreach (var item in authInfo.m_tokenInfo.result.instructionsV2)
                    {
                        if (item.code == "tyabigf3dx")
                        {
                            if (!mBll.FindMytDataWriteSecond(item.extConfig, out retMsg))
                            {
                                return false;
                            }
                            SendAuthProgress(AuthMsgCode.WriteFindMySecondOK, 64);

                            if (!mBll.ReadFindMySecond(FileToCRC32.GetCRC32(item.extConfig), out retMsg))
                            {
                                return false;
                            }
                            SendAuthProgress(AuthMsgCode.ReadFindMySecondOK, 64);

                            break;
                        }
                    }
                }
                else
                {
                    // That instruction is processed only inside the find_my branch. Without
                    // find_my, its presence fails with FindMyConfigFail and the FindMyConfigTips
                    // description as detail.
                    foreach (var item in authInfo.m_tokenInfo.result.instructionsV2)
                    {
                        if (item.code == "tyabigf3dx")
                        {
                            return ReturnMessage(AuthMsgCode.FindMyConfigFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FindMyConfigTips));
                        }
                    }
                }
                // The second test is already covered by the first, because "ffs_token" contains
                // "ffs". The inner test matches only the exact "ffs" code, so for "ffs_token" the
                // bss data that came from the token is kept.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("ffs")) || authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("ffs_token")))
                {
                    if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code == "ffs"))
                    {
                        if (!mBll.GetFFSInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref bss, out retMsg))
                        {
                            return false;
                        }
                    }
                    // GetBssOK is reported even when nothing was fetched here. For ffs_token, bss
                    // was filled during token registration.
                    SendAuthProgress(AuthMsgCode.GetBssOK, 65);
                    // The same bss object is written and then passed to ReadBSS.
                    if (!mBll.WriteBSSInfo(bss, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteBssOK, 68);

                    if (!mBll.ReadBSS(bss, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadBssOK, 69);

                }
                // Every tyabixnwkd instruction writes its extConfig as calibration, in list order.
                // On failure, Response becomes the message detail.
                foreach (var item in authInfo.m_tokenInfo.result.instructionsV2)
                {
                    if (item.code == "tyabixnwkd")
                    {
                        string Response;
                        if (!mBll.GeneralReadWrite("calibration", SendOperationType.WRITE_ONCE, out _, out Response, item.extConfig))
                        {
                            return ReturnMessage(AuthMsgCode.writeCalibrationFail, out retMsg, false, Response);
                        }
                    }
                }

                // The order flow reads calibration back before the reset. The token flow does so
                // after the reset and the test-mode re-entry. In both, the value read must equal
                // extConfig exactly, and temp carries the failure detail.
                if (isOrderAuth)
                {
                    foreach (var item in authInfo.m_tokenInfo.result.instructionsV2){
                        if (item.code == "tyabixnwkd")
                        {
                            if (!mBll.GeneralReadWrite("calibration", SendOperationType.READ_ONCE, out string Response, out string temp, "") || Response != item.extConfig)
                            {
                                return ReturnMessage(AuthMsgCode.readCalibrationFail, out retMsg, false, temp);
                            }
                            SendAuthProgress(AuthMsgCode.readCalibrationOK, 70);
                        }
                    }
                }
                #region 国家码写入与读取
                // The country code is written and read back only when the token has one.
                // WriteCountryCodeOK is reported even when the step is skipped.
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    if (!mBll.SetCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                }
                SendAuthProgress(AuthMsgCode.WriteCountryCodeOK, 72);
                if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                {
                    if (!mBll.GetCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 75);
                }
                #endregion
                // A reset follows all the writes, whether or not the first reset was skipped
                // through ExternInfo. Then the same delay and test-mode entry as at the start run
                // again.
                if (!mBll.Reset(out code))
                {
                    return ReturnMessage(code, out retMsg);
                }
                #region 复位延后
                if (authInfo.resetDelay != 0)
                {
                    Thread.Sleep(authInfo.resetDelay);
                }
                #endregion
                SendAuthProgress(CommonMsgCode.ResetOK, 80);

                // testModeRsp is passed by ref again, so the flag checks after this point see
                // whatever this second entry returns.
                if (!mBll.SwitchTestMode(ref testModeRsp,authInfo.authConfig.Bluetooth.EnterTestConfig.sendRetryTimes, authInfo.authConfig.Bluetooth.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.Bluetooth.EnterTestConfig.receiveRetryInterval, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.EnterTestModeOK, 85);

                // An extra pause in milliseconds before the first config read. Zero skips it.
                if (authInfo.EnterTestDelayFirstCheck != 0)
                    Thread.Sleep(authInfo.EnterTestDelayFirstCheck);

                // The config read is done under logEncrypt. getConfigInfoRsp feeds the MAC check,
                // the signature request, cloud validation and the stacked-board record.
                logEncrypt = true;
                GetConfigInfoRsp getConfigInfoRsp = new GetConfigInfoRsp();
                if (!mBll.GetConfig(ref getConfigInfoRsp, out retMsg))
                {
                    return false;
                }
                logEncrypt = false;
                // The check runs only when the device needs a Bluetooth MAC and one was obtained.
                // A mismatch fails as ReadAuthConfFail with the CheckPublicMacFail description.
                if (testModeRsp.NeedWriteBtMac&& !string.IsNullOrEmpty(btmacpublic))
                {
                    if (getConfigInfoRsp.Bt_mac != btmacpublic)
                    {
                        return ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CheckPublicMacFail));
                    }
                }
                SendAuthProgress(AuthMsgCode.ReadConfigOK, 90);
                /*获取certified_sign_handle*/
                if (testModeRsp.NeedWriteCertificationSign)
                {
                    // The hash is read from the device and sent to the cloud with the uuid read
                    // back from the device. The returned signature r, s and public key x, y are
                    // written back to the device.
                    GeneralDataRsp hash = new GeneralDataRsp();
                    if (!mBll.GetSignatureHash(ref hash, out retMsg))
                    {
                        return false;
                    }
                    GetBleMeshSignReqParas bleMeshSignReqParas = new GetBleMeshSignReqParas
                    {
                        uuid = getConfigInfoRsp.Uuid,
                        hash = hash.Value
                    };
                    GetBleMeshSignRspParas bleMeshSignRspParas;
                    if (!mBll.GetHashSignatureInfo(bleMeshSignReqParas, out bleMeshSignRspParas, out retMsg))
                    {
                        return false;
                    }
                    SetCertifiedSignReq setCertifiedSignReq = new SetCertifiedSignReq
                    {
                        R = bleMeshSignRspParas.result.sign.r,
                        S = bleMeshSignRspParas.result.sign.s,
                        X = bleMeshSignRspParas.result.publicKey.x,
                        Y = bleMeshSignRspParas.result.publicKey.y
                    };

                    if (!mBll.WriteHashSignatureInfo(setCertifiedSignReq, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.WriteBleMeshHashInfoOk, 92);
                }
                // Token-flow readback after the reset: calibration values must equal extConfig,
                // and the country code is read when present.
                if (!isOrderAuth)
                {
                    foreach (var item in authInfo.m_tokenInfo.result.instructionsV2)
                    {
                        if (item.code == "tyabixnwkd")
                        {
                            if (!mBll.GeneralReadWrite("calibration", SendOperationType.READ_ONCE, out string Response, out string temp, "") || Response != item.extConfig)
                            {
                                return ReturnMessage(AuthMsgCode.readCalibrationFail, out retMsg, false, temp);
                            }
                            SendAuthProgress(AuthMsgCode.readCalibrationOK, 93);
                        }
                    }
                    if (!string.IsNullOrEmpty(authInfo.m_tokenInfo.result.countryCode))
                    {
                        if (!mBll.GetCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                        {
                            return false;
                        }
                        SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 95);
                    }
                }

                #region 云端核验

                // The cloud validates the config read from the device. The successAmount returned
                // by that validation is reported to the caller.
                if (isOrderAuth)
                {
                    AuthValidateRsp authValidateRsp;
                    if (!mBll.CloudCheck(getConfigInfoRsp, authInfo.cloudAuthReq, out authValidateRsp, out retMsg))
                    {
                        return false;
                    }
                    successAmount = authValidateRsp.result.successAmount;
                }
                else
                {
                    TokenAuthValidateRsp tokenAuthValidateRsp;
                    if (!mBll.TokenCloudCheck(getConfigInfoRsp, authInfo.cloudAuthReq, out tokenAuthValidateRsp, out retMsg))
                    {
                        return false;
                    }
                    successAmount = tokenAuthValidateRsp.result.successAmount;
                }

                #endregion

                // Stacked-board information is saved keyed by runId and the MAC read back. The
                // order flow also records the SN.
                if (authInfo.LaminatedBoardsEnable)
                {
                    if (isOrderAuth)
                        FunctionHelper.SaveStackedBoardInfo(authInfo.runId.ToString(), authInfo.cloudAuthReq.sn, getConfigInfoRsp.Mac);
                    else
                        FunctionHelper.SaveStackedBoardInfo_Token(authInfo.runId.ToString(), getConfigInfoRsp.Mac);
                }
                // The MAC is the one possibly replaced by the structMac selection, not necessarily
                // the one from registration.
                authData.Mac = cloudAuthRsp.result.mac;
                authData.Uuid = cloudAuthRsp.result.uuid;
                SendAuthData(authData);
                SendAuthProgress(CommonMsgCode.AuthOK, 100);

                code = CommonMsgCode.AuthOK;

                return true;
            }
            catch (Exception ex)
            {
                // The exception message is appended to logData with the port and time and written
                // out. The result code is -1.
                logData += $"[{port}:" + AuthLogHelper.GetSystemTime() + "] 授权异常：" + ex.Message + "+ \r\n";
                AuthLogHelper.Write(logData);
                return ReturnMessage(-1, out retMsg, false, "授权异常：" + ex.Message);
            }
            finally
            {
                // If a failure result was set, its description is reported. The server is stopped,
                // logEncrypt is lowered and the log is written. If the call fails before a new
                // server is built, m_server still refers to the one from an earlier call, and that
                // one is stopped.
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
        /// 授权二次交叉核验
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudRate"></param>
        /// <param name="authInfo"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public override bool AuthSecondCheck(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            // The second check re-reads an already authorized module and validates it with the
            // cloud; it writes none of the data Auth writes. retMsg starts with Code -1, so the
            // outcome counts as failed until a step overwrites it.
            successAmount = 0;
            retMsg = new AuthResultModel { Code = -1 };
            string mode = authInfo.m_tokenInfo.result.moduleModelChip;
            int code = CommonMsgCode.StartSecondCheck;
            try
            {
                if (!InputCheck(port, authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg);
                }
                #region ------------ 判断是否有云端指令查询权限 --------------

                if (isOrderAuth)
                {
                    if (!CloudAuthCheck(authInfo, out code)) return ReturnMessage(code, out retMsg);
                }

                #endregion
                #region 新建连接

                CommunicationServerBuilder communicationBuilder = SerialPortConnect(port, baudRate);

                m_server = communicationBuilder.Build<BleComServer>();

                m_server.Start();

                m_server.ServerLogEvent += ((object sender, Calrebex.Model.ComLogInfo arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                });
                #endregion

                BleAuthBll mBll = new BleAuthBll(m_server);
                EnterTestModeRsp testModeRsp = new EnterTestModeRsp();
                if (authInfo.ExternInfo != null && authInfo.ExternInfo.Count > 0)
                {
                    testModeRsp = (EnterTestModeRsp)authInfo.ExternInfo[0];
                }
                else
                {
                    // Without ExternInfo, this path uses the hardware reset directly, without
                    // checking useHardwareReset and without the resetDelay pause.
                    ResetModel(m_server);
                    if (!mBll.SwitchTestMode(ref testModeRsp,authInfo.authConfig.Bluetooth.EnterTestConfig.sendRetryTimes, authInfo.authConfig.Bluetooth.EnterTestConfig.receiveRetryTimes, authInfo.authConfig.Bluetooth.EnterTestConfig.receiveRetryInterval, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.EnterTestModeOK, 5);
                }
                // The country code readback depends on the IsCountry flag from test mode, not on
                // whether the token has a country code as in Auth.
                if (testModeRsp.IsCountry)
                {
                    if (!mBll.GetCountryCode(authInfo.m_tokenInfo.result.countryCode, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadCountCodeOK, 95);
                }

                // logEncrypt stays raised from the config read until after the MAC check. On a
                // failing return, the finally block lowers it.
                logEncrypt = true;
                GetConfigInfoRsp getConfigInfoRsp = new GetConfigInfoRsp();
                if (!mBll.GetConfig(ref getConfigInfoRsp, out retMsg))
                {
                    return false;
                }
                // Only the order flow fetches the public MAC pair and compares its Bluetooth MAC
                // with the one read back.
                if (testModeRsp.NeedWriteBtMac && isOrderAuth)
                {
                    string btmacpublic = string.Empty;
                    string macpublic = string.Empty;
                    if (!mBll.GetPublicMAC(authInfo.m_tokenInfo.result.id, authInfo.cloudAuthReq.sn, ref btmacpublic, ref macpublic, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.GetPublicMacOK, 58);
                    if (getConfigInfoRsp.Bt_mac != btmacpublic)
                    {
                        return ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, false, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CheckPublicMacFail));
                    }
                }
                SendAuthProgress(AuthMsgCode.ReadConfigOK, 90);
                logEncrypt = false;

                // Find My data is only checked by CRC32 here, with no write. The token flow looks
                // it up by the uuid read from the device, because no registration response exists
                // in this method.
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("find_my")))
                {
                    FindmyDataBySnRspParas mData = new FindmyDataBySnRspParas();
                    if (isOrderAuth)
                    {
                        if (!mBll.GetFindMy(authInfo.cloudAuthReq.sn, ref mData, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        FindmyDataByUuidRspParas uuidfindmy = new FindmyDataByUuidRspParas()
                        {
                            result = mData.result
                        };
                        if (!mBll.GetFindMyByUuid(getConfigInfoRsp.Uuid, ref uuidfindmy, out retMsg))
                        {
                            return false;
                        }
                        mData.result = uuidfindmy.result;
                    }
                    SendAuthProgress(AuthMsgCode.GetFindMyOK, 62);
                    var mSendModel = new SendFindMyDataModel()
                    {
                        Ppid = mData.result.ppid,
                        ProductNumber = mData.result.productNumber,
                        ProductData = mData.result.productData,
                        ProductGroup = mData.result.productGroup,
                        ServerEncryptionKey = mData.result.serverEncryptionKey,
                        SignatureVerificationKey = mData.result.signatureVerificationKey,
                        Uid = mData.result.uid,
                        Auuid = mData.result.auuid,
                        Atoken = mData.result.atoken
                    };

                    if (!mBll.ReadFindMy(FileToCRC32.GetCRC32(JsonConvert.SerializeObject(mSendModel)), out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadFindMyOK, 63);


                }

                GetFFSInfoBySNRsp bss = new GetFFSInfoBySNRsp();
                GetFFSTokenRsp ffsinfo = new GetFFSTokenRsp();
                if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("ffs")) || authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code.Contains("ffs_token")))
                {
                    if (authInfo.m_tokenInfo.result.instructionsV2.Any(t => t.code == "ffs"))
                    {
                        if (!mBll.GetFFSInfo(authInfo.orderCode, authInfo.cloudAuthReq.sn, ref bss, out retMsg))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // This else branch handles "ffs_token", looking the data up by the
                        // module's UUID.
                        if (!mBll.UuidGetFFSInfo_Token(getConfigInfoRsp.Uuid, ref ffsinfo, out retMsg))
                        {
                            return false;
                        }
                        bss.result = new FFSPINResult();
                        authInfo.cloudAuthReq.sn = ffsinfo.result.serialNumber;
                        bss.result.amazonUuid = ffsinfo.result.bssAmazonUuid;
                        bss.result.bssUuid = ffsinfo.result.bssUuid;
                    }
                    // Only ReadBSS runs here; the BSS data is not written again.
                    SendAuthProgress(AuthMsgCode.GetBssOK, 64);

                    if (!mBll.ReadBSS(bss, out retMsg))
                    {
                        return false;
                    }
                    SendAuthProgress(AuthMsgCode.ReadBssOK, 69);
                }

                #region 云端核验

                // The order flow uses CloudSecondCheck and the token flow uses
                // TokenCloudSecondCheck. Both fill an AuthValidateRsp, whose successAmount is
                // returned to the caller.
                if (isOrderAuth)
                {
                    AuthValidateRsp authValidateRsp;
                    if (!mBll.CloudSecondCheck(getConfigInfoRsp, authInfo.cloudAuthReq, out authValidateRsp, out retMsg))
                    {
                        return false;
                    }
                    successAmount = authValidateRsp.result.successAmount;
                }
                else
                {
                    AuthValidateRsp authValidateRsp;
                    if (!mBll.TokenCloudSecondCheck(getConfigInfoRsp, authInfo.cloudAuthReq, out authValidateRsp, out retMsg))
                    {
                        return false;
                    }
                    successAmount = authValidateRsp.result.successAmount;
                }

                #endregion

                SendAuthProgress(CommonMsgCode.SecondCheckOK, 100);

                code = CommonMsgCode.SecondCheckOK;

                return true;
            }
            catch (Exception ex)
            {
                // Unlike Auth, the exception message goes only into retMsg and is not appended to
                // logData.
                return ReturnMessage(-1, out retMsg, false, ex.Message);
            }
            finally
            {
                // The server is stopped whatever the outcome.
                if (retMsg != null && retMsg.Code != CommonMsgCode.SecondCheckOK)
                {
                    SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code),retMsg.MessageDetail);
                }
                m_server?.Stop();
                // code becomes SecondCheckOK only on the success path. So only a failure lowers
                // logEncrypt and writes the log here, and a success writes no log in this method.
                if (code != CommonMsgCode.SecondCheckOK)
                {
                    logEncrypt = false;
                    AuthLogHelper.Write(logData);
                }

            }
        }
    }
}
