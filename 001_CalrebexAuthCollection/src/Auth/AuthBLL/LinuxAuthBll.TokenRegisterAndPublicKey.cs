/*
 * Registers a device's production token with the cloud and reads a public key back from the
 * firmware over the Linux communication server. RegisterToken builds a JSON object from the auth
 * request plus the given MAC, calls the remote interface, and on success reports a test log with
 * the returned uuid. GetMatterKeySL sends a type-4 request and accepts the reply only if the
 * requested key field in its JSON value is non-empty. Failures set retMsg through
 * FunctionHelper.ReturnMessage.
 */
using System;
using System.Dynamic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.LinuxCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class LinuxAuthBll
    {

        public bool RegisterToken(AuthInfoModel authInfo, string mac, ref CloudAuthRspModel rspParas, out AuthResultModel retMsg)
        {
            CloudAuthReqModel cloudAuthReq = authInfo.cloudAuthReq;
            // retMsg stays null on the success path.
            retMsg = null;
            dynamic strJson = new ExpandoObject();
            strJson.tokenId = cloudAuthReq.tokenId;
            strJson.sn = cloudAuthReq.sn;
            strJson.mac = mac;
            strJson.muid = cloudAuthReq.muid;
            strJson.chipId = cloudAuthReq.chipId;
            strJson.sftVersion = cloudAuthReq.sftVersion;
            rspParas = CalrebexCloudIf.CallRemoteInterfaceV1<object, CloudAuthRspModel>(strJson, "s.pt.dev.production.token.auth");
            // A null response is reported as a network problem, unlike a cloud-side rejection,
            // which carries errorMsg.
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(CommonMsgCode.PleaseCheckNet, out retMsg);
            }
            if (rspParas.success)
            {
                // result is dereferenced here, so a successful response must include it.
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, rspParas.result.uuid);
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, rspParas.errorMsg);
        }

        /// <summary>
        /// 读取公钥
        /// </summary>
        /// <param name="keyEnum">PublicKeyMtls or PublicKeyMatter</param>
        public bool GetMatterKeySL(SetCertificateTypeEnum keyEnum, ref PublicKeyRsp publicKeyRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            dynamic strJson = new ExpandoObject();
            strJson.type = 4;
            strJson.key = keyEnum.ToString();
            // The null check covers SendData returning true without a response object.
            if (linuxComServer.SendData(82, strJson, out publicKeyRsp, 1, 5, 300) && publicKeyRsp != null)
            {
                if (publicKeyRsp.Ret)
                {
                    bool readPublicKeySuccess = false;
                    // Only the field matching keyEnum is checked; any other enum value leaves the
                    // flag false and ends as FirmwareRetValueNull.
                    if (keyEnum == SetCertificateTypeEnum.publicKeyMtls)
                    {
                        // A null parse result counts as a failed read through the null-conditional
                        // access.
                        readPublicKeySuccess = !String.IsNullOrEmpty(JsonConvert.DeserializeObject<PublicKeyValue>(publicKeyRsp.Value)?.publicKeyMtls);
                    }
                    else if (keyEnum == SetCertificateTypeEnum.publicKeyMatter)
                    {
                        readPublicKeySuccess = !String.IsNullOrEmpty(JsonConvert.DeserializeObject<PublicKeyValue>(publicKeyRsp.Value)?.publicKeyMatter);
                    }
                    if (readPublicKeySuccess)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadPublicKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetValueNull));
                    }

                }
                else
                {
                    // Ret false means the firmware answered but reported failure.
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadPublicKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                // This branch covers both a failed send and a missing response.
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadPublicKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }
    }
}
