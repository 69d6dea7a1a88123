/*
 * Runs the steps of authorizing a device in production, over a Zigbee serial link and a cloud
 * service. Each public method performs one step and returns true on success, or false with retMsg
 * filled by FunctionHelper.ReturnMessage from an AuthMsgCode and a description. Device steps go
 * through the shared zigbeeComServer, usually clearing its connection buffer first, and most then
 * check the reply's Ret flag. Cloud steps call CalrebexCloudIf with a fixed API version string and
 * treat a null reply as a network problem. The caller carries values between steps: the MACRsp
 * that GetMac fills feeds registration and the cloud checks, and the token info feeds the
 * fingerprint and country-code steps.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.ZigbeeCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// Its only state is the server reference. Apart from SetCountryCodeV2 ending in
    /// SetCountryCode, no method calls another, so the caller decides the order of steps and which
    /// results to pass along.
    /// </summary>
    public class ZigbeeAuthBll
    {
        /// <summary>
        /// Every device step dereferences this server and its ConnectEntity, so it must be set
        /// before any of those methods runs; the cloud-only methods never touch it.
        /// </summary>
        public ZigbeeComServer zigbeeComServer { get; set; }

        public readonly int MAX_PARTITION_PACKAGE_SIZE = 180;

        /// <summary>
        /// Stores the server given; nothing else is initialized, and no connection is opened here.
        /// </summary>
        public ZigbeeAuthBll(ZigbeeComServer _ZigbeeComServer)
        {
            this.zigbeeComServer = _ZigbeeComServer;
        }

        /// <summary>
        /// 切换测试模式命令
        /// </summary>
        /// <returns></returns>
        public bool SwitchTestMode(EnterTestModeReq req, ref EnterTestModeRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval, out AuthResultModel retMsg)
        {
            // The try turns any exception raised during the exchange into the AZ31001 message
            // instead of letting it reach the caller, so retMsg is set on that path too.
            try
            {
                retMsg = null;
                // The buffer is cleared once, before all attempts, not between retries, so a late
                // reply to one attempt can still be in the buffer when the next attempt reads.
                zigbeeComServer.ConnectEntity.ClearBuffer();
                // Each pass sends once, passing 1 as the server's own send count. With
                // sendRetryTimes 3 there are at most three sends, and with 0 the loop is skipped
                // and the method fails at once with AZ30001. Each attempt overwrites rsp, even one
                // that fails.
                for (int i = 0; i < sendRetryTimes; i++)
                {
                    if (zigbeeComServer.SwitchTestMode(req, out rsp, 1, receiveRetryTimes, receiveRetryInterval))
                    {
                        return true;
                    }
                }
                // Reached only when every attempt returned false; the AZ30001 text is kept apart
                // from the AZ31001 text on the exception path, so the two causes show different
                // messages.
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CalrebexCloudHelp.GetErrorMsg("AZ30001"), false);
            }
            catch (Exception)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CalrebexCloudHelp.GetErrorMsg("AZ31001"), false);
            }

        }

        /// <summary>
        /// 切换PLC测试模式命令
        /// </summary>
        /// <returns></returns>
        public bool SwitchTestModePLC(ref EnterTestModeRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval, out AuthResultModel retMsg)
        {
            try
            {
                // The request is fixed here with action "enter" rather than taken from the caller,
                // unlike SwitchTestMode, which receives its request.
                PlcEnterTestModeReq req = new PlcEnterTestModeReq { action = "enter" };
                retMsg = null;
                zigbeeComServer.ConnectEntity.ClearBuffer();
                // Same retry scheme as SwitchTestMode: sendRetryTimes sends, each with a send
                // count of 1, and 0 means no send at all.
                for (int i = 0; i < sendRetryTimes; i++)
                {
                    if (zigbeeComServer.PlcSwitchTestMode(req, out rsp, 1, receiveRetryTimes, receiveRetryInterval))
                    {
                        return true;
                    }
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CalrebexCloudHelp.GetErrorMsg("AZ30001"), false);
            }
            catch (Exception)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CalrebexCloudHelp.GetErrorMsg("AZ31001"), false);
            }

        }
        /// <summary>
        /// 固件指纹
        /// </summary>
        /// <returns></returns>
        public bool FirmwareFingerprint(GetTokenInfoRspParas tokenInfo, ref GetFirmwareFingerRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Up to three attempts, but a retry happens only while GetMasterFirmwareFinger itself
            // returns false. The first reply that comes back decides the result, even when its Ret
            // is false.
            for (int i = 0; i < 3; i++)
            {
                if (zigbeeComServer.GetMasterFirmwareFinger(out rsp, 1, 50, 60))
                {
                    #region 主模组指纹
                    // When Ret is false, control falls to the FirmwareRetFail return below without
                    // retrying.
                    if (rsp.Ret)
                    {
                        if (string.IsNullOrEmpty(rsp.FirmwareName))
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirewareNameNull), false);
                        }
                        if (string.IsNullOrEmpty(rsp.FirmwareVer))
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirewareVerNull), false);
                        }
                        // The version is compared as an exact string with the token's
                        // firmwareVersion. Token "1.0.3" against a read of "1.0.3" succeeds;
                        // against "1.0.4" it fails. A null tokenInfo or result yields null, which
                        // no non-empty version equals. The firmware name is only checked for
                        // emptiness, never compared.
                        if (rsp.FirmwareVer != tokenInfo?.result?.firmwareVersion)
                        {
                            string message = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmwareNameMismatch) + "\n"
                                         + FunctionHelper.GetString("Token:", tokenInfo?.result?.firmwareVersion) + "\n"
                                         + FunctionHelper.GetString("FirmwareRead:", rsp?.FirmwareVer);//Downstream and upstream firmware version ID mismatch
                            // Only the mismatch description goes into retMsg, without the token
                            // and read values.
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmwareNameMismatch), false);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                    #endregion
                }
            }
            // Reached after three attempts with no reply at all, hence FirmwareRetNull rather than
            // FirmwareRetFail.
            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        /// <summary>
        /// 获取MAC地址
        /// </summary>
        /// <returns></returns>
        public bool GetMac(ref MACRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // A single attempt, and rsp.Ret is not inspected: true means only that a reply was
            // parsed into rsp. Callers then pass that rsp to Register, TokenRegister and the cloud
            // checks, which read its MAC.
            if (zigbeeComServer.ReadMAC(out rsp, 1, 200, 50))
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        /// <summary>
        /// 参数文件传输
        /// </summary>
        /// <returns></returns>
        public bool ParametricFileTransfer(string FirmwareConfigPath, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // The file is read into a fixed 200000-byte array passed by ref, and
            // ReadFileToByteArray signals failure by returning -1.
            byte[] FirmareByteArray = new byte[200000];
            if (FunctionHelper.ReadFileToByteArray(FirmwareConfigPath, ref FirmareByteArray) == -1)
            {
                // A file-read failure is reported with the OEMFileDownloadFail description under
                // the ParamFileTransferFail code.
                return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.OEMFileDownloadFail), false);
            }
            ConfigRsp rsp;
            // The whole array is sent, and the reply carries the device's CRC32 of what it
            // received, as a hex string.
            if (zigbeeComServer.DownloadConfig(FirmareByteArray, out rsp, 1, 10, 1000))
            {
                if (rsp.Ret)
                {
                    // The local CRC32 of the same array is compared with the device's. int.Parse
                    // with HexNumber reads eight hex digits as two's complement, so "1A2B3C4D"
                    // gives 0x1A2B3C4D and "FFFFFFFF" gives -1, matching a signed int from
                    // GetCRC32. A null or non-hex Crc32 makes int.Parse throw, and nothing here
                    // catches it.
                    int crc32 = FileToCRC32.GetCRC32(FirmareByteArray);
                    if (crc32 == int.Parse(rsp.Crc32, NumberStyles.HexNumber))
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CrcCheckFail), false);
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 参数文件校验
        /// </summary>
        /// <returns></returns>
        public bool CheckParametricFile(string FirmwareConfigPath, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // The local file is read again here rather than reused from ParametricFileTransfer, so
            // this check can run on its own, for example after a restart, without resending the
            // file.
            byte[] FirmareByteArray = new byte[200000];
            if (FunctionHelper.ReadFileToByteArray(FirmwareConfigPath, ref FirmareByteArray) == -1)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadConfFileFail), false);
            }
            ConfigRsp rsp;
            // QueryConfig sends no file data, so this step only compares the CRC of the
            // configuration already stored on the device with the local file.
            if (zigbeeComServer.QueryConfig(out rsp, 1, 10, 1000))
            {
                if (rsp.Ret)
                {
                    int crc32 = FileToCRC32.GetCRC32(FirmareByteArray);
                    // Same signed hex parse as in ParametricFileTransfer; a malformed Crc32 throws
                    // out of this method.
                    if (crc32 == int.Parse(rsp.Crc32, NumberStyles.HexNumber))
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CrcCheckFail), false);
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 设置PID
        /// </summary>
        /// <returns></returns>
        public bool SetPid(PIDReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            // A single attempt with no retry loop: a false from WritePID becomes FirmwareRetNull,
            // and a reply with Ret false becomes FirmwareRetFail.
            if (zigbeeComServer.WritePID(req, out rsp, 1, 250, 20))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WritePidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WritePidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 读PID
        /// </summary>
        /// <returns></returns>
        public bool GetPid(ref PIDRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // Up to three attempts. rsp.Ret is not checked, so true means only that some reply was
            // parsed into rsp.
            for (int i = 0; i < 3; i++)
            {
                if (zigbeeComServer.ReadPID(out rsp, 1, 150, 30))
                {
                    return true;
                }
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadPidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        /// <summary>
        /// 云端注册授权
        /// </summary>
        /// <returns></returns>
        public bool Register(AuthInfoModel authInfo, MACRsp macRsp, ref CloudAuthRspModel rspParas, out AuthResultModel retMsg)
        {
            // authInfo.cloudAuthReq must be non-null, since its fields are read directly to build
            // the request. The MAC comes from the device reply, not from the request model.
            CloudAuthReqModel reqPara = authInfo.cloudAuthReq;
            retMsg = null;
            AuthReq req = new AuthReq
            {
                tokenId = reqPara.tokenId,
                sn = reqPara.sn,
                sftVersion = reqPara.sftVersion,
                mac = macRsp.MAC,
                requestId = reqPara.requestId,
                stationCode = reqPara.stationCode,
                muid = reqPara.muid,
                chipId = reqPara.chipId
            };
            if (!string.IsNullOrEmpty(reqPara.stationCode))
            {
                req.stationCode = reqPara.stationCode;
            }
            // This call uses API version "2.0", while every other cloud call in this class passes
            // "1.0".
            AuthRsp rsp = CalrebexCloudIf.Auth(req, "2.0");
            if (rsp == null)
            {
                // A null reply means no usable response came back, so the message asks the
                // operator to check the network.
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (rsp.success)
            {
                // The uuid is read from rsp.result before conversion, so a successful reply must
                // carry a non-null result. The test log is reported before rspParas is filled.
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, rsp.result.uuid);
                // The JSON round trip copies fields from AuthRsp into CloudAuthRspModel by
                // property name; fields the target lacks are dropped. rspParas is replaced only on
                // success, so after a false it still holds whatever the caller passed in.
                rspParas = JsonConvert.DeserializeObject<CloudAuthRspModel>(JsonConvert.SerializeObject(rsp));
                return true;
            }
            else
            {
                // The cloud's own errorMsg becomes the message text, not a local description.
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, rsp.errorMsg, false);
            }
        }

        /// <summary>
        /// 云端注册授权
        /// </summary>
        /// <returns></returns>
        public bool TokenRegister(AuthInfoModel authInfo, MACRsp macRsp, ref CloudAuthRspModel rspParas, out AuthResultModel retMsg)
        {
            CloudAuthReqModel reqPara = authInfo.cloudAuthReq;
            retMsg = null;
            // The token request carries only the token, software version, serial number and MAC,
            // without requestId, stationCode, muid or chipId, and it is sent with API version
            // "1.0".
            TokenAuthReq req = new TokenAuthReq
            {
                tokenId = reqPara.tokenId,
                sftVersion = reqPara.sftVersion,
                sn = reqPara.sn,
                mac = macRsp.MAC
            };
            TokenAuthRsp rsp = CalrebexCloudIf.TokenAuth(req, "1.0");
            if (rsp == null)
            {
                // A null reply is reported with CommonMsgCode.PleaseCheckNet as the code and an
                // empty message, unlike Register, which uses RegisterFail with a description.
                return FunctionHelper.ReturnMessage(CommonMsgCode.PleaseCheckNet, out retMsg, "", false);
            }
            if (rsp.success)
            {
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, rsp.result.uuid);
                rspParas = JsonConvert.DeserializeObject<CloudAuthRspModel>(JsonConvert.SerializeObject(rsp));
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, rsp.errorMsg, false);
            }
        }

        /// <summary>
        /// 写入鉴权Key
        /// </summary>
        /// <returns></returns>
        public bool SetAuzkey(AuzkeyReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();

            BaseRsp rsp;
            // The request object goes out with command byte 134 through the generic SendData, and
            // the reply is parsed as a BaseRsp whose Ret decides the result.
            if (zigbeeComServer.SendData((byte)134, req, out rsp, 1, 300, 10))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuzkeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuzkeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 读取鉴权Key
        /// </summary>
        /// <returns></returns>
        public bool GetAuzkey(ref AuzkeyRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();

            // The read uses command byte 135 with a payload of 0. The reply is parsed straight
            // into the caller's AuzkeyRsp, and only its Ret is checked here.
            if (zigbeeComServer.SendData((byte)135, 0, out rsp, 1, 300, 10))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuzkeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuzkeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 写入国家码
        /// </summary>
        /// <param name="takeInfo"></param>
        /// <param name="CountryCodeV2"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetCountryCodeV2(GetTokenInfoRspParas takeInfo, ref string CountryCodeV2, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The URL comes from takeInfo.result, so both must be non-null. GetResponse blocks
            // until the download answers, and with no try here, a failed request throws out of
            // this method.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(takeInfo.result.powerParamFileUrl);
            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            Stream stream = response != null ? response.GetResponseStream() : null;
            if (response != null)
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    // The whole body is decoded with Encoding.Default, the same encoding
                    // SetCountryCode uses to turn it back into bytes.
                    CountryCodeV2 = Encoding.Default.GetString(buffer.ToArray());
                }
                response.Close();
            }
            else
            {
                // On this path retMsg stays null even though the result is false, so a caller
                // cannot rely on retMsg to explain every false from this method.
                return false;
            }

            // The downloaded text is both handed back through the ref parameter and written to the
            // device, so a caller can pass the same string to GetCountryCode to verify it.
            return SetCountryCode(CountryCodeV2, out retMsg);
        }

        /// <summary>
        /// 写入国家码
        /// </summary>
        /// <param name="countCode"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetCountryCode(string countCode, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The bytes are produced with Encoding.Default, matching the decoding in
            // GetCountryCode, so the text written and the text read back can compare equal.
            byte[] cmdBuf = Encoding.Default.GetBytes(countCode);
            BaseRsp rsp;
            // Sent with command byte 34 in a single attempt; the reply is parsed as a BaseRsp.
            if (zigbeeComServer.SendData((byte)34, cmdBuf, out rsp, 1, 10, 300))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 读取国家码
        /// </summary>
        /// <param name="countryCode"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetCountryCode(string countryCode, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            // The read sends a null request with command byte 35 and takes the reply as raw bytes,
            // not as a parsed response object.
            BaseReq req = null;
            byte[] rsp;
            if (zigbeeComServer.SendData((byte)35, req, out rsp, 1, 10, 300))
            {
                if (rsp != null)
                {
                    string readCode = Encoding.Default.GetString(rsp);
                    // The comparison is exact and case-sensitive: "US" against "us" fails, and so
                    // does any extra byte in the reply, such as a trailing zero.
                    if (countryCode == readCode)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CountryCodeMismatch), false);
                    }
                }
                else
                {
                    // A reply that arrived but decoded to null bytes is treated as a firmware
                    // failure, not a missing reply.
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 云端获取固件数字签名
        /// </summary>
        /// <param name="FirmwareKey"></param>
        /// <param name="tokenId"></param>
        /// <param name="mac"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetFirmwareKey(ref string FirmwareKey, string tokenId, string mac, out AuthResultModel retMsg)
        {
            retMsg = null;
            GetModuleSignReqParas req = new GetModuleSignReqParas();
            req.mac = mac;
            req.tokenId = tokenId;
            // The signature is always requested under the fixed firmware name "calrebex_zigbee",
            // whatever name the module reported.
            req.firmwareName = "calrebex_zigbee";

            // FirmwareKey is assigned only on success; on any failure it keeps the value the
            // caller passed in.
            GetModuleSignRspParas rsp = CalrebexCloudIf.GetModuleSign(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFirmwareKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (rsp.success)
            {
                // The signature string from the cloud is returned as it is. rsp.result must be
                // non-null whenever success is true.
                FirmwareKey = rsp.result.sign;
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFirmwareKeyFail, out retMsg, rsp.errorMsg, false);
            }
        }

        /// <summary>
        /// 写入固件数字签名
        /// </summary>
        /// <param name="req"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetFirmwareKey(WriteFirmwareKeyReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            // A single attempt; the caller builds req, so the signature obtained from
            // GetFirmwareKey must already be in it.
            if (zigbeeComServer.WriteFirmwareKey(req, out rsp, 1, 300, 10))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFirmwareKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFirmwareKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 云端鉴权
        /// </summary>
        /// <param name="macRsp"></param>
        /// <param name="accessKey"></param>
        /// <param name="authCheckReq"></param>
        /// <param name="rspParas"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool CloudCheck(MACRsp macRsp, string accessKey, CloudAuthReqModel authCheckReq, out AuthValidateRsp rspParas, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Both uuid and mac are set to the device MAC, and this first check also sends
            // requestId and nodeCode from the request model.
            AuthValidateReq req = new AuthValidateReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = macRsp.MAC,
                accessKey = accessKey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = macRsp.MAC,
                requestId = authCheckReq.requestId,
                nodeCode = authCheckReq.nodeCode
            };
            // rspParas receives whatever the cloud returns, including unsuccessful replies, so
            // after a false the caller can still inspect it unless it is null.
            rspParas = CalrebexCloudIf.AuthValidate(req, "1.0");
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (rspParas.success)
            {
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, rspParas.errorMsg, false);
            }
        }

        /// <summary>
        /// 云端二次鉴权
        /// </summary>
        /// <returns></returns>
        public bool CloudSecondCheck(MACRsp macRsp, string accessKey, CloudAuthReqModel authCheckReq, out AuthValidateRsp rspParas, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Unlike CloudCheck, this request has no requestId and goes to AuthCheckNew; uuid and
            // mac are again both the MAC.
            AuthCheckReq req = new AuthCheckReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = macRsp.MAC,
                accessKey = accessKey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = macRsp.MAC,
                nodeCode = authCheckReq.nodeCode
            };
            rspParas = CalrebexCloudIf.AuthCheckNew(req, "1.0");
            if (rspParas == null)
            {
                // The first and second checks share the AuthValidatenFail code, so only the
                // message text tells a caller which check failed.
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (rspParas.success)
            {
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, rspParas.errorMsg, false);
            }
        }

        /// <summary>
        /// 云端鉴权
        /// </summary>
        /// <returns></returns>
        public bool TokenCloudCheck(MACRsp macRsp, string accessKey, CloudAuthReqModel authCheckReq, out TokenAuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {

            retMsg = null;
            // The token variant leaves out both requestId and nodeCode; every other field is
            // filled the same way as in CloudCheck.
            TokenAuthValidateReq req = new TokenAuthValidateReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = macRsp.MAC,
                accessKey = accessKey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = macRsp.MAC
            };
            // The reply type here is TokenAuthValidateRsp, while the token second check returns
            // AuthValidateRsp, the same type the non-token checks use.
            validateRsp = CalrebexCloudIf.TokenAuthValidate(req, "1.0");

            if (validateRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (validateRsp.success)
            {
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp.errorMsg, false);
            }
        }

        /// <summary>
        /// 云端二次鉴权
        /// </summary>
        /// <returns></returns>
        public bool TokenCloudSecondCheck(MACRsp macRsp, string accessKey, CloudAuthReqModel authCheckReq, out AuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Same fields as TokenCloudCheck, sent to TokenAuthCheckNew; as in every cloud check,
            // a null reply and a refused check both end in AuthValidatenFail.
            TokenAuthCheckReq req = new TokenAuthCheckReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = macRsp.MAC,
                accessKey = accessKey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = macRsp.MAC
            };
            validateRsp = CalrebexCloudIf.TokenAuthCheckNew(req, "1.0");

            if (validateRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (validateRsp.success)
            {
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp.errorMsg, false);
            }
        }

        /// <summary>
        /// 写入MAC地址
        /// </summary>
        /// <returns></returns>
        public bool SetMac(MACWriteReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();
            MACWriteRsp rsp;
            // A single attempt through WriteMac, with the reply parsed as a MACWriteRsp whose Ret
            // decides the result.
            if (zigbeeComServer.WriteMac(req, out rsp, 1, 300, 10))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);//firmware return fail
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 写入MAC地址
        /// </summary>
        /// <returns></returns>
        public bool SetMacPLC(MACWriteReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            zigbeeComServer.ConnectEntity.ClearBuffer();

            MACWriteRspPlc rsp;
            // Same request type as SetMac, but sent through WriteMacPlc, whose reply is a
            // MACWriteRspPlc. The failure codes match SetMac's, so retMsg alone does not show
            // which variant failed.
            if (zigbeeComServer.WriteMacPlc(req, out rsp, 1, 300, 10))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);//firmware return fail
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }


    }
}
