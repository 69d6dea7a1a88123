/*
 * Moves secondary HomeKit data, JD keys and FFS/WSS provisioning data between a cloud service
 * (CalrebexCloudIf) and a device reached through WifiComServer. Every public method returns true
 * on success. On failure it returns false and fills retMsg through FunctionHelper.ReturnMessage
 * with an auth code and a description. Cloud calls map a null response to a check-network message,
 * and an unsuccessful response to the server's own errorMsg. Device calls map a failed send to
 * FirmwareRetNull and a reply whose Ret is false to FirmwareRetFail. JDRegister's response type is
 * what SetJDkey consumes, and ReadHomekitSecond verifies a value written by HomekitDataWriteSecond
 * when given the same extConfig.
 */
using System.Dynamic;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Code;
using ElleLin;
using Calrebex.AuthCollection.Model.CloudModel;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Model.WifiAuthModel;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class WifiAuthBll
    {
        public bool HomekitDataWriteSecond(string extConfig, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Empties the connection's buffer before the request goes out; ReadHomekitSecond sends
            // without doing this.
            WifiComServer.ConnectEntity.ClearBuffer();

            // The request is an ExpandoObject, so its members are added at run time. This write
            // uses type 0 and ReadHomekitSecond uses type 4, both with key "homekitV2", so the two
            // address the same entry.
            dynamic req = new ExpandoObject();
            req.type = 0;
            req.key = "homekitV2";
            req.value = extConfig;
            req.encode = "utf8";

            UniversalDataReadAndWriteRsp resp = new UniversalDataReadAndWriteRsp();

            // Command 18 with the numeric arguments 1, 60 and 50; ReadHomekitSecond sends with the
            // same values. A false return means no usable reply, which is reported as
            // FirmwareRetNull rather than FirmwareRetFail.
            if (WifiComServer.SendData(18, req, out resp, 1, 60, 50))
            {
                if (resp.Ret)
                {
                    return true;
                }

                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomekitSecondFail,
                    out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
            }

            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomekitSecondFail,
                out retMsg,
                CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        public bool ReadHomekitSecond(string extConfig, out AuthResultModel retMsg)
        {
            retMsg = null;

            dynamic req = new ExpandoObject();
            req.type = 4;
            req.key = "homekitV2";

            UniversalDataReadAndWriteRsp resp;
            if (WifiComServer.SendData(18, req, out resp, 1, 60, 50))
            {
                if (resp.Ret)
                {
                    // The read-back must equal extConfig exactly, using ordinal, case-sensitive
                    // string comparison. For example, writing "abc" and reading back "abc " fails
                    // with the ReadHomekitSecondCheckFail description under the
                    // ReadHomekitSecondFail code.
                    if (resp.Value != extConfig)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomekitSecondFail,
                            out retMsg,
                            CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadHomekitSecondCheckFail),false);
                    }
                    else
                    {
                        return true;
                    }
                }

                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomekitSecondFail,
                    out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
            }

            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomekitSecondFail,
                out retMsg,
                CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        public bool JDRegister(QueryMacSNReqParas req, ref QueryMacSNRspParas rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Queries the cloud with version "2.0". The response is stored in rsp before any
            // check, so the caller receives it even when the method returns false.
            rsp = CalrebexCloudIf.QueryMacSN(req,"2.0");

            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetKeyFail,
                    out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }

            if (rsp.success)
            {
                return true;
            }

            // When the cloud answers but reports failure, its errorMsg becomes the description
            // instead of a local code description.
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetKeyFail,
                out retMsg,
                rsp.errorMsg, false);
        }


        public bool SetJDkey(QueryMacSNRspParas snQueryInfo, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();

            // An empty datas list means the cloud returned no key. It is rejected before anything
            // is sent to the device.
            if (snQueryInfo.result.datas.Count == 0)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteJDKeyFail,
                    out retMsg,
                    CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteJDKeyFail_KeyNull), false);
            }

            // Only the first entry's jdSecretKey is written; any further entries in datas are
            // ignored.
            SetCkeyValueReq req = new SetCkeyValueReq
            {
                Ckey = snQueryInfo.result.datas[0].jdSecretKey,
            };

            BaseRsp resp;
            // Command 0xF0 with sub-bytes 0x00 0x11 sets the key, and GetJDkey uses 0x00 0x12 to
            // read it back.
            if (WifiComServer.SendData(0xF0, new byte[] { 0x00, 0x11 }, req, out resp))
            {
                if (resp.Ret)
                {
                    return true;
                }

                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteJDKeyFail,
                    out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
            }

            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteJDKeyFail,
                out retMsg,
                CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull),
                false);
        }

        public bool GetJDkey(ref string jdkey, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();

            // The read request carries no body, so a null SetCkeyValueReq is passed as the
            // payload.
            SetCkeyValueReq req = null;
            GetCkeyValueRsp resp;
            if (WifiComServer.SendData(0xF0, new byte[] { 0x00, 0x12 }, req, out resp))
            {
                if (resp.Ret)
                {
                    // jdkey is assigned only on success; on every failure path the caller's value
                    // stays unchanged.
                    jdkey = resp.Ckey;
                    return true;
                }

                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadJDKeyFail,
                    out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
            }

            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadJDKeyFail,
                out retMsg,
                CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        public bool GetFFSInfo(string orderCode, string sn, ref GetFFSInfoBySNRsp rsp, ref WssConfigModel _writeFFSInfoReqout, out AuthResultModel retMsg)
        {
            retMsg = null;

            GetFFSInfoBySNReq req = new GetFFSInfoBySNReq
            {
                orderCode = orderCode,
                sn = sn,
            };
            
            // Cloud call with version "1.0". As in JDRegister, rsp is handed back to the caller
            // whatever the outcome.
            rsp = CalrebexCloudIf.GetFFSInfo(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail,
                     out retMsg,
                     CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (rsp.success == false)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail,
                     out retMsg,
                     rsp.errorMsg, false);
            }
            else
            {
                // On success a new WssConfigModel replaces the caller's reference, with eight
                // fields copied one-to-one from rsp.result. On failure the caller's model is left
                // untouched.
                _writeFFSInfoReqout = new WssConfigModel()
                {
                    Sn = rsp.result.sn,
                    DevicePublicKey = rsp.result.devicePublicKey,
                    DevicePrivateKey = rsp.result.devicePrivateKey,
                    CertificateFile = rsp.result.certificateFile,
                    ManufacturerName = rsp.result.manufacturerName,
                    DeviceName =rsp.result.deviceName,
                    ProductIndex = rsp.result.productIndex,
                    DeviceTypePublicKey = rsp.result.deviceTypePublicKey
                };
            }

            return true;
        }

        public bool GetTokenFFSInfo(string orderCode, string sn, ref GetWssTokenRsp rsp, ref WssConfigModel _writeFFSInfoReqout, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The orderCode argument is sent as tokenId; sn is not included in this request.
            var req = new WSSGetReq()
            {
                tokenId = orderCode
            };

            rsp = CalrebexCloudIf.TokenWSSGet(req);
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail,
                     out retMsg,
                     CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (rsp.success == false)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail,
                     out retMsg,
                     rsp.errorMsg, false);
            }
            else
            {
                // The field mapping matches GetFFSInfo, so both cloud sources produce the same
                // WssConfigModel shape.
                _writeFFSInfoReqout = new WssConfigModel()
                {
                    Sn = rsp.result.sn,
                    DevicePublicKey = rsp.result.devicePublicKey,
                    DevicePrivateKey = rsp.result.devicePrivateKey,
                    CertificateFile = rsp.result.certificateFile,
                    ManufacturerName = rsp.result.manufacturerName,
                    DeviceName = rsp.result.deviceName,
                    ProductIndex = rsp.result.productIndex,
                    DeviceTypePublicKey = rsp.result.deviceTypePublicKey
                };
            }

            return true;
        }

        private bool CheckFFSInfo(string ffsPid, string certificateData, GetFFSInfoRsp Req,
            ref WriteFFSInfoReq rsp, out int Code)
        {
            // Code stays -1 only when Req is null; every other failure sets a specific FFS code.
            Code = -1;
            if (Req == null)
            {
                return false;
            }

            // Checks run in a fixed order and stop at the first empty value. For example, if pin
            // is present but privateKeyData is empty, Code becomes GetFfsFail_KeyNull, and the
            // certificate, sn, yubiKey and PID checks never run.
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

            // certificateData and ffsPid come from parameters, while the other four values are
            // read from Req.Result.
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

            // rsp is written only after all six values pass, so a failed check leaves the caller's
            // WriteFFSInfoReq unchanged.
            rsp.DSNData = Req.Result.sn;
            rsp.CertData = certificateData;
            rsp.PINData = Req.Result.pin;
            rsp.PIDData = ffsPid;
            rsp.KeyData = Req.Result.privateKeyData;
            rsp.DpssData = Req.Result.yubiKeyPublicKeyData;
            return true;
        }

        public bool WriteFFSInfo(string writeInfo, int crcCheck, out AuthResultModel retMsg)
        {
            
            retMsg = null;

            WifiComServer.ConnectEntity.ClearBuffer();

            // Writes the whole string as the WssOBleConfig type through GeneralWrite, passing
            // MAX_PARTITION_PACKAGE_SIZE and crcCheck through. GeneralWrite's own failure message
            // is reused as the description under WriteFfsFail.
            if (!GeneralWrite(GeneralWriteOrReadEnum.WssOBleConfig, writeInfo, MAX_PARTITION_PACKAGE_SIZE, out var returnMsg, crcCheck))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteFfsFail,
                    out retMsg,
                    returnMsg, false);
            }

            return true;
        }
    }
}
