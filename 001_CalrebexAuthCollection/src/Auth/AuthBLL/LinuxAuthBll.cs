/*
 * Drives the factory provisioning of a device over the shared LinuxComServer. Each step sends one
 * numbered command, waits for a reply, and reports failure through FunctionHelper.ReturnMessage,
 * which fills retMsg and supplies the return value. The FFS steps run as a chain: GetFFSInfo
 * fetches cloud data and a certificate into an FFSInfoReq, WriteFFSInfo streams that object to the
 * device, and CheckCRCFFSInfo compares the device's CRCs with the same object. HomeKit data
 * follows the same write-then-read pattern: the request built by WriteHomekitAtoken is the one
 * ReadHomekitAtokenAndCheck compares against. MAC and country-code methods write or read single
 * values.
 */
using System;
using System.Text;
using Calrebex.AuthCollection.Helper;
using Calrebex.Module.ProtocolServer.LinuxCom;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.AuthCollection.Model.CloudModel;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class LinuxAuthBll
    {
        /// <summary>
        /// The one channel every command in this class goes through. The constructor sets it, and
        /// because it is publicly settable it can be swapped between calls.
        /// </summary>
        public LinuxComServer linuxComServer { get; set; }


        public readonly int MAX_PARTITION_PACKAGE_SIZE = 1000;
        public LinuxAuthBll(LinuxComServer _LinuxComServer)
        {
            linuxComServer = _LinuxComServer;
        }
        /// <summary>
        /// 激活测试模式
        /// </summary>
        /// <returns></returns>
        public bool EnterTestMode(ref LinuxEnterTestModeRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval, out AuthResultModel retMsg)
        {
            // Any exception, including one thrown by SendData, becomes EnterTestModeFail carrying
            // the exception text.
            try
            {
                retMsg = null;
                LinuxEnterTestModeReq req = new LinuxEnterTestModeReq();
                req.Action = "enter";
                // Each outer attempt sends once and lets SendData retry the receive
                // receiveRetryTimes times. The first success returns true without looking inside
                // rsp. If sendRetryTimes is zero or less, nothing is sent and the method goes
                // straight to the failure below.
                for (int i = 0; i < sendRetryTimes; i++)
                {
                    if (linuxComServer.SendData((byte)Cmd.SwitchTestMode, req, out rsp, 1, receiveRetryTimes, receiveRetryInterval))
                    {
                        return true;
                    }
                }
                // Reached only when every attempt failed, and reported as FirmwareRetNull.
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
            catch (Exception e)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, e.Message);
            }

        }

        /// <summary>
        /// 获取Ffs信息
        /// </summary>
        public bool GetFFSInfo(string orderCode, string sn, string ffsPid, ref GetFFSInfoRsp rsp, ref FFSInfoReq writeFFSInfoReq, out AuthResultModel retMsg)
        {
            retMsg = null;


            // On a cloud failure, retMsg keeps whatever GetFfsBySn set, and the method returns
            // false without adding its own message.
            if (CalrebexCloudHelp.GetFfsBySn(orderCode, sn, out rsp, out retMsg))
            {
                string certificateFilePath;

                // Assumes a successful cloud reply carries Result.certificateFile. The file goes
                // under "FFSInfo" with a name built from the serial, so sn "A1" gives
                // "device_A1.pem". Its URL, md5 and size are passed to the downloader.
                if (!FunctionHelper.DownloadFile(rsp.Result.certificateFile.url, rsp.Result.certificateFile.md5, rsp.Result.certificateFile.size, "FFSInfo", ("device_" + sn) + ".pem", out certificateFilePath))
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.DownloadCertificate));
                }
                else
                {
                    int Code;
                    // CheckFFSInfo receives the contents of the downloaded certificate as its
                    // certificate data, so CertData ends up holding that text. It is this same
                    // value that is later sent and checked by CRC.
                    if (CheckFFSInfo(ffsPid, System.IO.File.ReadAllText(certificateFilePath), rsp, ref writeFFSInfoReq, out Code))
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail, out retMsg, CodeDescription.GetCurrentCodeDesc(Code));
                    }
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Req is the cloud reply being validated, and rsp is the request being filled, despite the
        /// names. Fields are checked in a fixed order and the first empty one sets Code. Code stays
        /// -1 only when Req is null. Req.Result itself is not null-checked. Nothing is copied into
        /// rsp unless every check passes.
        /// </summary>
        private bool CheckFFSInfo(string ffsPid, string certificateData, GetFFSInfoRsp Req, ref FFSInfoReq rsp, out int Code)
        {
            Code = -1;
            if (Req == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.pin))
            {
                Code = AuthMsgCode.GetFfsFail_PinNull;
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.privateKeyData))
            {
                Code = AuthMsgCode.GetFfsFail_KeyNull;
                return false;
            }
            if (string.IsNullOrEmpty(certificateData))
            {
                Code = AuthMsgCode.GetFfsFail_CrefNull;
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.sn))
            {
                Code = AuthMsgCode.GetFfsFail_DSNNull;
                return false;
            }
            if (string.IsNullOrEmpty(Req.Result.yubiKeyPublicKeyData))
            {
                Code = AuthMsgCode.GetFfsFail_AmazonKeyNull;
                return false;
            }
            if (string.IsNullOrEmpty(ffsPid))
            {
                Code = AuthMsgCode.GetFfsFail_FfPidNull;
                return false;
            }
            rsp.DSNData = Req.Result.sn;
            rsp.CertData = certificateData;
            rsp.PINData = Req.Result.pin;
            rsp.PIDData = ffsPid;
            rsp.KeyData = Req.Result.privateKeyData;
            // The cloud's yubiKeyPublicKeyData travels as DpssData. CheckCRCFFSInfo later compares
            // DpssDataCRC32 against this same field.
            rsp.DpssData = Req.Result.yubiKeyPublicKeyData;
            return true;
        }

        public bool WriteFFSInfo(FFSInfoReq rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The whole request is serialized with Newtonsoft to JSON and encoded as UTF-8. The
            // start length, the chunks and the final CRC all describe this one byte array.
            byte[] data = Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(rsp));


            StartWritingFFSInfoReq startDataReq = new StartWritingFFSInfoReq();
            startDataReq.Length = data.Length;
            BaseRsp startDataRsp;
            // Command 52 announces the total byte count before any data is sent. It receives up to
            // 50 times, with an interval argument of 60.
            bool uAction = linuxComServer.SendData<StartWritingFFSInfoReq, BaseRsp>(52, startDataReq, out startDataRsp, 1, 50, 60);
            // A missing reply or Ret false counts the same as a failed send.
            if (!uAction || startDataRsp == null || !startDataRsp.Ret)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFfsFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteFfs_StartFail));
            }
            int eachNumber = 512;

            // The page count is one more than the number of full 512-byte chunks. For 1300 bytes:
            // 1300/512 = 2, so 3 pages of 512, 512 and 276. For exactly 1024 bytes it is also 3,
            // and the third page works out to 1024 - 2*512 = 0 bytes.
            int totalPageSize = data.Length / eachNumber + 1;
            BaseRsp writePartitionRsp;
            for (int i = 1; i <= totalPageSize; i++)
            {
                int nEachNumber = i == totalPageSize ? data.Length - (i - 1) * eachNumber : eachNumber;//总字符数 - 已分发字符数 < 分发数，则以总字符数为准

                byte[] items = new byte[nEachNumber];

                // Copies from offset (i-1)*512. Page 3 of the 1300-byte example starts at 1024.
                Array.Copy(data, (i - 1) * eachNumber, items, 0, (i == totalPageSize ? data.Length - (i - 1) * eachNumber : eachNumber));

                // Command 53 carries the raw chunk bytes, not a request object. The first chunk
                // that fails aborts the whole write, and the start command is not repeated.
                bool Result = linuxComServer.SendData<byte[], BaseRsp>(53, items, out writePartitionRsp, 1, 50, 200);
                if (!Result || writePartitionRsp == null || !writePartitionRsp.Ret)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFfsFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteFfs_WriteFail));
                }

            }

            //发送结束写入FFS信息
            EndWritingFFSInfoReq endFFSInfoReq = new EndWritingFFSInfoReq();

            // The CRC32 covers the full serialized array rather than any single chunk, so the
            // device can check the reassembled data.
            endFFSInfoReq.CRC32 = FileToCRC32.GetCRC32(data);

            BaseRsp endRsp;

            // A successful end command with no reply counts as a failure, like the start and
            // chunk replies.
            if (linuxComServer.SendData(54, endFFSInfoReq, out endRsp, 1, 50, 200) && endRsp != null)
            {
                if (endRsp.Ret)
                {
                    return true;
                }
            }

            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFfsFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.EndWriteFfsFail));

        }
        /// <summary>
        /// 检查CRC
        /// </summary>
        public bool CheckCRCFFSInfo(FFSInfoReq rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            BaseReq temp = null;
            CheckFFSInfoRsp CheckResult;
            // Command 55 is sent with a null body. The device answers with one CRC32 per FFS
            // field.
            bool uAction = linuxComServer.SendData(55, temp, out CheckResult, 1, 70, 90);
            if (uAction && CheckResult != null)
            {
                if (CheckResult.Ret)
                {
                    // Each field's CRC is computed locally from the same string that was
                    // serialized. The order is Key, Cert, PID, PIN, DSN, Dpss, and the first
                    // mismatch decides the message. rsp must be the object passed to WriteFFSInfo,
                    // or the comparisons are meaningless.
                    if (CheckResult.KeyDataCRC32 != FileToCRC32.GetCRC32(rsp.KeyData))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FfsCrcCheckFail_Key));
                    }
                    if (CheckResult.CertDataCRC32 != FileToCRC32.GetCRC32(rsp.CertData))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FfsCrcCheckFail_Cref));
                    }
                    if (CheckResult.PIDDataCRC32 != FileToCRC32.GetCRC32(rsp.PIDData))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FfsCrcCheckFail_Pid));
                    }
                    if (CheckResult.PINDataCRC32 != FileToCRC32.GetCRC32(rsp.PINData))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FfsCrcCheckFail_Pin));
                    }
                    if (CheckResult.DSNDataCRC32 != FileToCRC32.GetCRC32(rsp.DSNData))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FfsCrcCheckFail_DSN));
                    }
                    if (CheckResult.DpssDataCRC32 != FileToCRC32.GetCRC32(rsp.DpssData))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FfsCrcCheckFail_Amazon));
                    }

                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }

            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
            // Reached only when the device returned Ret true and all six CRCs matched.
            return true;
        }
        /// <summary>
        /// 写MasterMac
        /// </summary>
        public bool WriteMasterMAC(string masterMac, out AuthResultModel retMsg)
        {
            retMsg = null;

            // At most two attempts, and the second is made only when WriteMasterMAC itself returns
            // false. A null reply or Ret false ends the method at once without retrying.
            for (int i = 0; i < 2; i++)
            {
                if (linuxComServer.WriteMasterMAC(new WriteMasterMACReq
                {
                    MAC = masterMac,
                }, out BaseRsp rsp, 1, 30, 100))
                {
                    if (rsp == null)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMasterMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                    }
                    else
                    {
                        if (!rsp.Ret)
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMasterMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                        }
                    }
                    return true;
                }
            }

            // Both sends failed, and this is reported as a timeout.
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMasterMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
        }


        /// <summary>
        /// 读取MasterMac
        /// </summary>
        public bool ReadMasterMAC(ref string masterMac, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Uses the same two-attempt pattern as WriteMasterMAC. masterMac is a ref parameter
            // and is changed only on success, so the caller's value survives any failure.
            for (int i = 0; i < 2; i++)
            {
                if (linuxComServer.ReadMasterMAC(out ReadMasterMACRsp rsp, 1, 30, 100))
                {

                    if (rsp == null)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                    }
                    else
                    {
                        // An empty or null MAC in a reply counts as a read failure of its own,
                        // separate from a missing reply.
                        if (!string.IsNullOrEmpty(rsp.MAC))
                        {
                            masterMac = rsp.MAC;
                            return true;
                        }
                        else
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadMasterMacRetNull));
                        }

                    }
                }
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMasterMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
        }
        /// <summary>
        /// 写子mac
        /// </summary>
        public bool WriteSlaveMAC(int cpu, string mac, out AuthResultModel retMsg)
        {

            retMsg = null;
            WriteSlaveMACReq req = new WriteSlaveMACReq
            {
                CPU = cpu,
                MAC = mac
            };

            // A single attempt, receiving up to 10 times with an interval argument of 500.
            bool isCheckOk = linuxComServer.WriteSlaveMAC(req, out BaseRsp rsp, 1, 10, 500);

            // rsp?.Ret != true treats a null reply and Ret false alike. The message names the CPU
            // and the configured MAC.
            if (!isCheckOk || (rsp?.Ret != true))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSlaveMacFail, out retMsg, $"CPU {cpu}:[配置{mac}]");
            }
            return true;
        }

        /// <summary>
        /// 读取Slave Mac 并 对比
        /// </summary>
        public bool ReadSlaveMACThenCheck(int cpu, string mac, out AuthResultModel retMsg)
        {

            retMsg = null;
            ReadSlaveMACReq req = new ReadSlaveMACReq
            {
                CPU = cpu
            };

            bool isCheckOk = linuxComServer.ReadSlaveMAC(req, out ReadSlaveMACRsp rsp, 1, 10, 500);

            // A send failure carries an empty description, unlike the mismatch below.
            if (!isCheckOk)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadSlaveMacFail, out retMsg, "");
            }
            else if (rsp?.MAC != mac)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadSlaveMacFail, out retMsg, $"CPU {cpu}:[读取{rsp?.MAC}≠配置{mac}]");
            }
            return true;
        }
        /// <summary>
        /// 写国家码
        /// </summary>
        public bool WriteCountCode(string countryCode, out AuthResultModel retMsg)
        {
            retMsg = null;
            WriteCountryCodeReq req = new WriteCountryCodeReq
            {
                Country = countryCode
            };
            // One attempt, receiving up to 6 times with an interval argument of 1000.
            if (linuxComServer.WriteCountryCode(req, out BaseRsp rsp, 1, 6, 1000))
            {
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else
                {
                    if (!rsp.Ret)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
        }
        /// <summary>
        /// 从固件读取国家码
        /// </summary>
        public bool ReadCountryCode(string countryCode, out AuthResultModel retMsg)
        {
            retMsg = null;

            // countryCode here is the expected value, not an output. Only the reply's Country is
            // read back and compared.
            if (linuxComServer.ReadCountryCode(out ReadCountryCodeRsp rsp, 1, 6, 1000))
            {
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else
                {
                    if (!rsp.Ret)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                    // Exact ordinal comparison, so "cn" and "CN" count as a mismatch.
                    if (countryCode != rsp.Country)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CountryCodeMismatch));
                    }
                }
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
        }
        /// <summary>
        /// 写homekit
        /// </summary>
        public bool WriteHomekitAtoken(GetHomeKitDataRsp homekitRsp, string sn, ref WriteHomekitAtokenReq atokenReq, out AuthResultModel retMsg)
        {

            retMsg = null;

            // Most fields come from the cloud result, which must be non-null, but Sn comes from
            // the sn argument. atokenReq is assigned before sending, so the caller keeps the built
            // request even if the write fails. That request is what ReadHomekitAtokenAndCheck
            // expects.
            atokenReq = new WriteHomekitAtokenReq
            {
                AccessoryName = homekitRsp.result.accessoryName,
                Manufacture = homekitRsp.result.manufacture,
                Model = homekitRsp.result.model,
                Sn = sn,
                Auuid = homekitRsp.result.auuid,
                Atoken = homekitRsp.result.atoken,
                SetupSalt = homekitRsp.result.setupSalt,
                SetupVerify = homekitRsp.result.setupVerify,
                SetupId = homekitRsp.result.setupId,
                ProductData = homekitRsp.result.productData,
                SetupCode = homekitRsp.result.setupCode
            };
            // Command 68, receiving up to 5 times with an interval argument of 2000.
            if (linuxComServer.SendData(68, atokenReq, out BaseRsp rsp, 1, 5, 2000))
            {
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else
                {
                    if (!rsp.Ret)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));

        }

        /// <summary>
        /// 读取HomeKit并且检查
        /// </summary>
        public bool ReadHomekitAtokenAndCheck(WriteHomekitAtokenReq cloudReq, out AuthResultModel retMsg)
        {
            retMsg = null;
            BaseReq temp = null;

            // Command 69 is sent with a null body. A failed send and a missing reply both end up
            // in the FirmwareRetNull branch below.
            if (linuxComServer.SendData(69, temp, out ReadHomekitRsp retInfo, 1, 5, 2000) && retInfo != null)
            {
                if (retInfo.Ret)
                {
                    // Equals is called on the cloudReq side, so every compared cloudReq field must
                    // be non-null. A null device field just counts as a mismatch. Each message
                    // appends ",Send->" with the sent value and ",recv->" with the read value.
                    if (!cloudReq.Sn.Equals(retInfo.Sn))
                    {
                        string desc = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SN) + ",Send->" + cloudReq.Sn + ",recv->" + retInfo.Sn;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, desc);
                    }
                    if (!cloudReq.AccessoryName.Equals(retInfo.AccessoryName))
                    {
                        string desc = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_AccessName) + ",Send->" + cloudReq.AccessoryName + ",recv->" + retInfo.AccessoryName;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, desc);
                    }

                    if (!cloudReq.Manufacture.Equals(retInfo.Manufacture))
                    {
                        string desc = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Manufacture) + ",Send->" + cloudReq.Manufacture + ",recv->" + retInfo.Manufacture;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, desc);
                    }
                    if (!cloudReq.Model.Equals(retInfo.Model))
                    {
                        string desc = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Model) + ",Send->" + cloudReq.Model + ",recv->" + retInfo.Model;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, desc);
                    }
                    // Auuid, Atoken, SetupSalt, SetupVerify and SetupId are never read back or
                    // compared. Only these name, vendor, model, serial and product fields are
                    // checked.
                    if (!cloudReq.ProductData.Equals(retInfo.ProductData))
                    {
                        string desc = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_ProductData) + ",Send->" + cloudReq.ProductData + ",recv->" + retInfo.ProductData;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, desc);
                    }
                    // SetupCode is compared only when the device reports Ver exactly "2.0". Any
                    // other version string skips that check.
                    if(retInfo.Ver == "2.0")
                    {
                        if (!cloudReq.SetupCode.Equals(retInfo.SetupCode))
                        {
                            string desc = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SetupCode) + ",Send->" + cloudReq.SetupCode + ",recv->" + retInfo.SetupCode;
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, desc);
                        }
                    }
                   

                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }

            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
            // Reached only when the device returned Ret true and every compared field matched.
            return true;
        }
    }
}
