/*
 * Checks a device's stored authorization settings against expected values, confirms them with
 * cloud services, and sends files and a URL/config string to the device. Every device-facing
 * method goes through the shared linuxComServer field's SendData with a command code and request
 * object. A false return from SendData is reported as a timeout, a null response as an empty
 * firmware reply, and a false Ret flag as a firmware failure. The cloud methods build their
 * requests from the ReadConfigInfoRsp that ReadConfigInfo fills in, so that read normally comes
 * first. Public methods report failure through an AuthResultModel set by
 * FunctionHelper.ReturnMessage and leave it null on success. The three private file helpers return
 * only a bool or an error string, and none calls another, so the caller must run them in prepare,
 * chunk, finish order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.CloudModel;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.Module.ProtocolServer.LinuxCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class LinuxAuthBll
    {
        /// <summary>
        /// Reads the device's config and compares it field by field with writeReqPara, stopping at
        /// the first mismatch. AuthKey and UUID must match exactly. PID, ApSSID and ApPWD are
        /// compared only when the device returned a non-empty value, so an empty PID from the
        /// firmware passes whatever writeReqPara holds. rsp keeps whatever SendData filled in, even
        /// when a check fails.
        /// </summary>
        public bool ReadConfigInfo(WriteConfigInfoReq writeReqPara, out ReadConfigInfoRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;

            // A false return from SendData is reported by the outer else as a firmware timeout,
            // before any field is examined.
            if (linuxComServer.SendData((byte)LinuxAuthLogic.CommandType.READ_CONFIG_INFO, new BaseReq(), out rsp, 1, 6, 1000))
            {
                // The send can succeed and still produce no parsed response. That case gets the
                // empty-firmware-return text rather than a mismatch message.
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
                }
                else if (writeReqPara.AuthKey != rsp.AuthKey)
                {
                    // The message holds the field label, the check-fail text, the device's value
                    // and then the expected value, which the text calls the cloud value. For
                    // example, a device key A1 against an expected B2 yields AuthKey, the fail
                    // text, then A1, then B2.
                    string strMsg = "AuthKey" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail) + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareReadValue) + ":" + rsp.AuthKey + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CloudGetValue) + ":" + writeReqPara.AuthKey;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, strMsg, false);
                }
                else if (writeReqPara.UUID != rsp.UUID)
                {
                    string strMsg = "UUID" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail) + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareReadValue) + ":" + rsp.UUID + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CloudGetValue) + ":" + writeReqPara.UUID;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, strMsg, false);
                }
                else if (!string.IsNullOrEmpty(rsp.PID) && (rsp.PID!= writeReqPara.PID))
                {
                    // Reached only when the device reported a PID. A null or empty PID skips this
                    // comparison entirely.
                    string strMsg = "PID" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail) + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareReadValue) + ":" + rsp.PID + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CloudGetValue) + ":" + writeReqPara.PID;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, strMsg, false);
                }
				else if (!string.IsNullOrEmpty(rsp.ApSSID) && (rsp.ApSSID != writeReqPara.ApSSID))
                {
                    // The same non-empty rule applies here: a device that reports no hotspot name
                    // is not compared against writeReqPara.ApSSID.
                    string strMsg = "WifiHotspotName" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail) + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareReadValue) + ":" + rsp.ApSSID + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CloudGetValue) + ":" + writeReqPara.ApSSID;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, strMsg, false);
                }
                else if (!string.IsNullOrEmpty(rsp.ApPWD) && (rsp.ApPWD != writeReqPara.ApPWD))
                {
                    string strMsg = "WifiPassword" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail) + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareReadValue) + ":" + rsp.ApPWD + "," + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CloudGetValue) + ":" + writeReqPara.ApPWD;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, strMsg, false);
                }
                else
                {
                    // Every applicable field matched, and retMsg stays null.
                    return true;
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut), false);
            }
        }

      

        /// <summary>
        /// Sends the values read from the device to CalrebexCloudIf.AuthValidate with version
        /// "1.0", together with the request id, token id, serial and node code from authInfo. muid
        /// and chipId are sent empty. authInfo.m_tokenInfo.result must be non-null, or building the
        /// request throws. On success, successAmount takes the cloud's count; on any failure it
        /// stays 0.
        /// </summary>
        public bool CloudCheck(string mac, AuthInfoModel authInfo, ReadConfigInfoRsp configReadRsp, out int successAmount, out AuthResultModel retMsg)
        {
            retMsg = null;
            successAmount = 0;
            var validateReq = new AuthValidateReq
            {
                requestId = authInfo.cloudAuthReq.requestId,
                tokenId = authInfo.m_tokenInfo.result.id,
                sn = authInfo.cloudAuthReq.sn,
                uuid = configReadRsp.UUID,
                muid = "",
                mac = mac,
                accessKey = configReadRsp.AuthKey,
                wifiHotspotName = configReadRsp.ApSSID,
                wifiPassword = configReadRsp.ApPWD,
                chipId = "",
                sftVersion = CalrebexCloudIf.SftVersion,
                nodeCode = authInfo.cloudAuthReq.nodeCode,
            };

            var rsp = CalrebexCloudIf.AuthValidate(validateReq, "1.0");
            // A null reply is reported with the check-network text. A reply with success set to
            // false carries its own errorMsg, which is appended after the validation-fail text.
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else if (rsp.success)
            {
                successAmount = rsp.result.successAmount;
                return true;
            }
            else
            {
                string strMsg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + rsp.errorMsg;
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, strMsg, false);
            }

        }

        /// <summary>
        /// Follows the same flow as CloudCheck, but calls AuthCheckNew with an
        /// ElleLin.AuthCheckReq, which carries no requestId. The null, success and error handling
        /// and the reset of successAmount to 0 are identical.
        /// </summary>
        public bool CloudSecondCheck(string mac, AuthInfoModel authInfo, ReadConfigInfoRsp configReadRsp, out int successAmount, out AuthResultModel retMsg)
        {
            retMsg = null;
            successAmount = 0;
            var validateReq = new ElleLin.AuthCheckReq
            {
                tokenId = authInfo.m_tokenInfo.result.id,
                sn = authInfo.cloudAuthReq.sn,
                uuid = configReadRsp.UUID,
                muid = "",
                mac = mac,
                accessKey = configReadRsp.AuthKey,
                wifiHotspotName = configReadRsp.ApSSID,
                wifiPassword = configReadRsp.ApPWD,
                chipId = "",
                sftVersion = CalrebexCloudIf.SftVersion,
                nodeCode = authInfo.cloudAuthReq.nodeCode,
            };

            var rsp = CalrebexCloudIf.AuthCheckNew(validateReq, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else if (rsp.success)
            {
                successAmount = rsp.result.successAmount;
                return true;
            }
            else
            {
                string strMsg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + rsp.errorMsg;
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, strMsg, false);
            }

        }

        /// <summary>
        /// Token variant of CloudCheck. tokenId and sn come straight from a CloudAuthReqModel
        /// instead of an AuthInfoModel, and no nodeCode is sent. Results are handled as in
        /// CloudCheck.
        /// </summary>
        public bool CloudCheckToken(string mac, CloudAuthReqModel cloudAuthReq, ReadConfigInfoRsp configReadRsp, out int successAmount, out AuthResultModel retMsg)
        {
            retMsg = null;
            successAmount = 0;
            var validateReq = new ElleLin.TokenAuthValidateReq
            {
                tokenId = cloudAuthReq.tokenId,
                sn = cloudAuthReq.sn,
                uuid = configReadRsp.UUID,
                muid = "",
                mac = mac,
                accessKey = configReadRsp.AuthKey,
                wifiHotspotName = configReadRsp.ApSSID,
                wifiPassword = configReadRsp.ApPWD,
                chipId = "",
                sftVersion = CalrebexCloudIf.SftVersion,
               
            };

            var rsp = CalrebexCloudIf.TokenAuthValidate(validateReq, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else if (rsp.success)
            {
                successAmount = rsp.result.successAmount;
                return true;
            }
            else
            {
                string strMsg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + rsp.errorMsg;
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, strMsg, false);
            }
        }

        /// <summary>
        /// Token variant of CloudSecondCheck that calls TokenAuthCheckNew. It takes the same inputs
        /// as CloudCheckToken and handles results the same way.
        /// </summary>
        public bool CloudSecondCheckToken(string mac, CloudAuthReqModel cloudAuthReq, ReadConfigInfoRsp configReadRsp, out int successAmount, out AuthResultModel retMsg)
        {
            retMsg = null;
            successAmount = 0;
            var validateReq = new ElleLin.TokenAuthCheckReq
            {
                tokenId = cloudAuthReq.tokenId,
                sn = cloudAuthReq.sn,
                uuid = configReadRsp.UUID,
                muid = "",
                mac = mac,
                accessKey = configReadRsp.AuthKey,
                wifiHotspotName = configReadRsp.ApSSID,
                wifiPassword = configReadRsp.ApPWD,
                chipId = "",
                sftVersion = CalrebexCloudIf.SftVersion,
            };

            var rsp = CalrebexCloudIf.TokenAuthCheckNew(validateReq, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else if (rsp.success)
            {
                successAmount = rsp.result.successAmount;
                return true;
            }
            else
            {
                string strMsg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + rsp.errorMsg;
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, strMsg, false);
            }
        }
      
        /// <summary>
        /// Announces an upcoming transfer to the device with the file's type, MD5, size and name.
        /// Returns true only when SendData succeeds, a response arrives and its Ret flag is set. No
        /// error text is produced, so the caller must supply one.
        /// </summary>
        private bool PrepairDownloadFile(string fileType, string md5, int size, string fileName)
        {
            var req = new PrepairDownloadFileReq()
            {
                FileType = fileType,
                Md5 = md5,
                Size = size,
                FileName = fileName
            };

            BaseRsp rsp = null;

            var ret = linuxComServer.SendData((byte)LinuxAuthLogic.CommandType.PREPAIR_DOWNLOAD_FILE, req, out rsp, 1, 60, 50);

            if (!ret || rsp == null || !rsp.Ret)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the whole file into memory and sends it to the device as DOWNLOADING_FILE packets
        /// whose size grows with the file's length. An open or read exception and an empty file
        /// both yield the FileOpenFailOrNull text. Any rejected packet stops the transfer with
        /// FileDownFail after earlier packets have already been accepted.
        /// </summary>
        private bool GerneralDownloadFile(string file, out string error)
        {
            error = string.Empty;
            FileStream fs = null;
            byte[] bytes = null;

            try
            {
                fs = new FileStream(file, FileMode.Open, FileAccess.Read);
                bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
            }
            catch
            {
                error = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FileOpenFailOrNull);
                return false;
            }
            finally
            {
                // Runs on every path, including when the constructor threw and fs is still null,
                // hence the null-conditional call.
                fs?.Close();
            }

            // An empty file gets the open-fail text here instead of entering the chunk loop.
            if (bytes.Length == 0)
            {
                error = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FileOpenFailOrNull);
                return false;
            }

            var bRet = false;
            int len = 1000;

            // Chunk size depends on file length: up to 200000 bytes uses 1000, up to 500000 uses
            // 2000, up to 1000000 uses 4000, and larger files use 8000. For example, a 300000-byte
            // file goes out as 150 packets of 2000.
            if (bytes.Length <= 200000)
            {
                len = 1000;

            }
            else if (bytes.Length > 200000 && (bytes.Length <= 500000))
            {
                len = 2000;

            }
            else if (bytes.Length > 500000 && bytes.Length <= 1000000)
            {
                len = 4000;
            }
            else
            {
                len = 8000;
            }

            // The index counts chunks, not bytes, and the run ends in the last-chunk branch, which
            // returns.
            for (int sendFilesTimes = 0; sendFilesTimes < bytes.Length; sendFilesTimes++)
            {
                // True for the chunk that reaches or passes the end. With 2500 bytes and len 1000,
                // indexes 0 and 1 send full 1000-byte chunks and index 2 sends the remaining 500.
                // With exactly 2000 bytes, index 1 is already the last chunk.
                if ((sendFilesTimes + 1) * len >= bytes.Length)
                {
                    var sendBuf = bytes.Skip(sendFilesTimes * (len)).Take(bytes.Length - sendFilesTimes * len).ToArray();

                    BaseRsp rsp1 = null;
                    // The final packet is sent with SendData arguments 20 and 100, unlike the 60
                    // and 50 used for the middle packets.
                    bRet = linuxComServer.SendData((byte)LinuxAuthLogic.CommandType.DOWNLOADING_FILE, sendBuf, out rsp1, 1, 20, 100);

                    if (!bRet || rsp1 == null || !rsp1.Ret)
                    {
                        error = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FileDownFail);
                        return false;
                    }

                    // Success is declared only after the device acknowledges the final packet.
                    return true;
                }
                else
                {
                    var sendBuf = bytes.Skip(sendFilesTimes * (len)).Take(len).ToArray();

                    BaseRsp rsp = null;
                    bRet = linuxComServer.SendData((byte)LinuxAuthLogic.CommandType.DOWNLOADING_FILE, sendBuf, out rsp, 1, 60, 50);

                    if (!bRet || rsp == null || !rsp.Ret)
                    {
                        error = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FileDownFail);
                        return false;
                    }
                }
            }

            error = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FileDownFail);
            return false;
        }

        /// <summary>
        /// Sends the closing command with a null request body and an argument of 600, larger than
        /// in any other SendData call here. Returns true only when SendData succeeds and the
        /// response's Ret flag is set.
        /// </summary>
        private bool GeneralFinishDownload()
        {
            BaseReq req = null;
            BaseRsp rsp = null;

            var ret = linuxComServer.SendData((byte)LinuxAuthLogic.CommandType.FINISH_DOWNLOAD_FILE, req, out rsp, 1, 600, 50);

            if (!ret || rsp == null || !rsp.Ret)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Asks the cloud, through CalrebexCloudHelp.CheckKey, to check the PSK key against the
        /// given uuid. The request holds exactly one PSK entry. A null reply gives the
        /// check-network text. A failed reply passes the cloud's errorMsg through as is, without
        /// the fail-code prefix text that the cloud check methods add.
        /// </summary>
        public bool KeyCheck(string uuid, string pskkey, out AuthResultModel retMsg)
        {
            retMsg = null;

            var req = new KeyCheckReq()
            {
                keys = new List<KeysItem>()
            };

            req.uuid = uuid;

            var keyPsk = new KeysItem()
            {
                type = KeyType.PSK,
                val = pskkey
            };

            req.keys.Add(keyPsk);

            if (req.keys.Any())
            {
                var ret = CalrebexCloudHelp.CheckKey(req);

               
                if (ret == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.KeyCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc( CommonMsgCode.PleaseCheckNet), false);
                }
                else if (ret.success)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.KeyCheckFail, out retMsg, ret.errorMsg, false);
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes urlAndConfig to the device as a WRITE_ONCE key/value entry named urlAndConfig
        /// with utf8 encoding, then checks the device's answer. Because req is an ExpandoObject
        /// typed as dynamic, the SendData call is bound at runtime, and the request's shape is
        /// defined only by the four properties set here.
        /// </summary>
        public bool WriteUrlAndConfigInfo(string urlAndConfig, out AuthResultModel retMsg)
        {
            retMsg = null;

            dynamic req = new System.Dynamic.ExpandoObject();
            req.type = SendOperationType.WRITE_ONCE;
            req.key = "urlAndConfig";
            req.value = urlAndConfig;
            req.encode = "utf8";

            BaseRsp rsp = null;
            // Three failures are told apart, all under WriteUrlAndConfigFail. A false SendData
            // gives the timeout text, a null response gives the empty-return text, and a false Ret
            // gives the firmware-fail text.
            if (linuxComServer.SendData((byte)LinuxAuthLogic.CommandType.WRITE_URL_CONFIG_INFOR_AND_CHECK, req, out rsp, 1, 50, 60))
            {
               
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteUrlAndConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
                }
                else if (!rsp.Ret)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteUrlAndConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteUrlAndConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut), false);
            }

        }
    }
}
