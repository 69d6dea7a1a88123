/*
 * Checks a device token with the cloud service, and reads or writes key and certificate data on
 * the module through WifiComServer. TokenCloudSecondCheck builds a check request from the config
 * response, the MAC/MUID response and the stored token info, then reports how many successes the
 * cloud returned. GetMatterKeySL asks the firmware for a named public key and succeeds only when
 * the JSON it returns holds the matching field. WriteCertificate sends a value in one command-28
 * message when it is short, or as a start, data and finish partition sequence when it is longer
 * than MAX_PARTITION_PACKAGE_SIZE. Each failure returns false with a message built from code
 * descriptions.
 */
using System;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Model;
using Newtonsoft.Json;
namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class WifiAuthBll
    {
        /// <summary>
        /// Chunk size measured in string characters; a value longer than this is written with the
        /// partition sequence instead of a single message.
        /// </summary>
        public readonly int MAX_PARTITION_PACKAGE_SIZE = 1024;

        /// <summary>
        /// Returns true only when the cloud reports success, and only then copies successAmount
        /// from the result; on every other path successAmount stays 0 and retMsg carries the
        /// failure.
        /// </summary>
        public bool TokenCloudSecondCheck(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp,
            AuthInfoModel authInfo, out int successAmount, out AuthResultModel retMsg)
        {

            retMsg = null;
            successAmount = 0;
            ElleLin.TokenAuthCheckReq req = new ElleLin.TokenAuthCheckReq()
            {
                tokenId = authInfo.cloudAuthReq.tokenId,
                accessKey = configInfoRsp.Auzkey,
                sftVersion = authInfo.cloudAuthReq.sftVersion,
                sn = authInfo.cloudAuthReq.sn,
                mac = getMacAndMuidRsp.Mac,
                wifiHotspotName = configInfoRsp.ApSsid ?? "",
                wifiPassword = configInfoRsp.Appwd ?? "",
            };

            // ESP modules identify themselves by muid and other modules by uuid; a muid set here
            // stays in the request after the next block runs.
            if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower().Contains("esp"))
            {
                req.muid = getMacAndMuidRsp.Muid;
            }
            else
            {
                req.uuid = configInfoRsp.Uuid;
            }
            // This block always sets uuid again, replacing the value from the branch above. For
            // example, with NeedWriteMac 2 and a token type containing "wifi", uuid becomes
            // productionId followed by configInfoRsp.Mac; otherwise it becomes configInfoRsp.Uuid.
            if (rsp.NeedWriteMac < 3&&authInfo.m_tokenInfo.result.type.Contains("wifi"))
            {
                req.uuid = authInfo.m_tokenInfo.result.productionId + configInfoRsp.Mac;
            }
            else
            {
                req.uuid = configInfoRsp.Uuid;
            }

            var rspModel = ElleLin.CalrebexCloudIf.TokenAuthCheckNew(req, "1.0");
            // A null reply means the cloud gave no answer, so the message points the user to the
            // network instead of the token.
            if (rspModel == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (rspModel.success)
            {
                successAmount = rspModel.result.successAmount;
                return true;
            }

            // The cloud's own error text is appended after the generic description.
            string desc = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + rspModel.errorMsg;
            return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, desc, false);
        }

        /// <summary>
        /// publicKeyRsp is filled by SendData through its out parameter, so the caller's object is
        /// replaced.
        /// </summary>
        public bool GetMatterKeySL(SetCertificateTypeEnum keyEnum, ref PublicKeyRsp publicKeyRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The buffer is cleared first so that bytes left over from an earlier exchange are not
            // read as this reply.
            WifiComServer.ConnectEntity.ClearBuffer();
            dynamic d = new System.Dynamic.ExpandoObject();
            // Command 28 with type 4 reads a key, while WriteCertificate uses type 0 on the same
            // command to write one.
            d.type = 4;
            d.key = keyEnum.ToString();
            if (WifiComServer.SendData(28, d, out publicKeyRsp, 1, 20, 200))
            {
                if (publicKeyRsp.Ret)
                {
                    bool IsPublicData = false;
                    // Only the JSON field that matches keyEnum counts. With any other enum value
                    // IsPublicData stays false, and the read fails with FirmwareRetValueNull even
                    // when the firmware reports success.
                    if (keyEnum == SetCertificateTypeEnum.publicKeyMtls)
                    {
                        IsPublicData = !string.IsNullOrEmpty(JsonConvert.DeserializeObject<PublicKeyValue>(publicKeyRsp.Value)?.publicKeyMtls);
                    }
                    else if (keyEnum == SetCertificateTypeEnum.publicKeyMatter)
                    {
                        IsPublicData = !string.IsNullOrEmpty(JsonConvert.DeserializeObject<PublicKeyValue>(publicKeyRsp.Value)?.publicKeyMatter);
                    }
                    if (IsPublicData)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadPublicKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetValueNull), false);
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadPublicKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadPublicKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// certificateCrc is used only by the partitioned path; a short value is sent without it.
        /// </summary>
        public bool WriteCertificate(SetCertificateTypeEnum keyEnum, string certificate, int certificateCrc, out string error)
        {
            error = string.Empty;

            {
                BaseRsp rsp = new BaseRsp();
                PublicKeyRsp debugRsp = new PublicKeyRsp();
                // d is built on every call but is only sent by the single-message path.
                dynamic d = new System.Dynamic.ExpandoObject();
                d.type = 0;
                d.key = keyEnum.ToString();
                d.value = certificate;
                // For example, a 2500-character certificate takes the partition path, while one of
                // exactly 1024 characters goes in a single message.
                if (certificate.Length > MAX_PARTITION_PACKAGE_SIZE)
                {
                    GeneralConfigPartitionStartReq start_req = new GeneralConfigPartitionStartReq();
                    start_req.key = keyEnum.ToString();
                    start_req.size = certificate.Length;
                    // The start step announces the key and the total length before any data is
                    // sent; if it fails, the write stops before any chunk goes out.
                    if (WifiComServer.GeneralConfigWritePartitionStart(start_req, out rsp, 1, 3, 300))
                    {
                        if (!rsp.Ret)
                        {
                            error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.StartWriteDataFail)}:{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail)}";
                            return false;
                        }
                    }
                    else
                    {
                        error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.StartWriteDataFail)}:{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull)}";
                        return false;
                    }

                    // For 2500 characters the loop sends chunks of 1024 at offset 0, 1024 at
                    // offset 1024 and 452 at offset 2048, then stops when offset reaches 2500.
                    int offset = 0;
                    while (offset < certificate.Length)
                    {
                        GeneralConfigPartitionDataReq req = new GeneralConfigPartitionDataReq();
                        int tempLen = Math.Min(certificate.Length - offset, MAX_PARTITION_PACKAGE_SIZE);
                        req.key = keyEnum.ToString();
                        req.value = certificate.Substring(offset, tempLen);
                        // Each chunk carries its own offset, so the receiver can place it in the
                        // partition.
                        req.offset = offset;
                        if (WifiComServer.GeneralConfigWritePartitionData(req, out rsp, 1, 3, 300))
                        {
                            if (!rsp.Ret)
                            {
                                error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.TranslateDataFail)}:{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail)}";
                                return false;
                            }
                        }
                        else
                        {
                            error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.TranslateDataFail)}:{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull)}";
                            return false;
                        }
                        offset += tempLen;
                    }

                    // The finish step carries the caller's CRC32 for the whole value and runs only
                    // after every chunk was accepted.
                    GeneralConfigPartitionFinishReq finish_req = new GeneralConfigPartitionFinishReq();
                    finish_req.key = keyEnum.ToString();
                    finish_req.crc32 = certificate != null ? certificateCrc : 0;
                    if (WifiComServer.GeneralConfigWritePartitionFinish(finish_req, out rsp, 1, 50, 300))
                    {
                        if (!rsp.Ret)
                        {
                            error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.EndingDataFail)}:{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail)}";
                            return false;
                        }
                    }
                    else
                    {
                        error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.EndingDataFail)}:{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull)}";
                        return false;
                    }
                }
                else
                {
                    // Short values use command 28 with type 0, which holds the key and the full
                    // value in one message.
                    if (WifiComServer.SendData(28, d, out debugRsp, 1, 5, 300))
                    {
                        if (!debugRsp.Ret)
                        {
                            error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail)}";
                            return false;
                        }
                    }
                    else
                    {
                        error = $"{CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull)}";
                        return false;
                    }
                }
            }

            // Reached only after every firmware step it made returned Ret true; error is then left
            // empty.
            return true;
        }
    }
}
