/*
 * Authorizes a device by combining requests to the device over the BLE link (bleComServer) with
 * calls to the cloud service (CalrebexCloudIf). GeneralReadWrite, ReadPcbaMac and
 * WriteAndCheckConfig talk to the device. The token methods and the work-order methods talk to the
 * cloud, and GetMacFromPMS looks a MAC up in the cloud. Every method returns a bool. On failure it
 * reports why through an out string or through the AuthResultModel built by
 * FunctionHelper.ReturnMessage. WriteAndCheckConfig and the validate methods take the same uuid,
 * access key and MAC triple.
 */
using System;
using System.Dynamic;
using Calrebex.Module.ProtocolServer.BleCom;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer;
using ElleLin;
using System.Security.Cryptography;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using System.Net.NetworkInformation;
using Calrebex.AuthCollection.Enums;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class BleAuthBll
    {
        /// <summary>
        /// Reads or writes one keyed value on the device; type picks the direction. It returns true
        /// only when a reply arrives and its Ret flag is set. value stays empty when the reply
        /// carries no Value, and error stays empty on success.
        /// </summary>
        public bool GeneralReadWrite(string key, SendOperationType type, out string value, out string error, string writeValue = "")
        {
            value = "";
            error = "";
            // Clears the receive buffer first so leftover bytes from an earlier exchange are not
            // taken as this reply.
            bleComServer.ConnectEntity.ClearBuffer();
            dynamic j = new ExpandoObject();
            j.type = (int)type;
            j.key = key;
            // The value field is left out entirely when writeValue is null or empty, so writing an
            // empty string cannot be expressed.
            if (!string.IsNullOrEmpty(writeValue))
            {
                j.value = writeValue;
            }
            UniversalDataReadAndWriteRsp rsp;
            // Two kinds of failure are kept apart: no reply gives FirmwareRetNull, while a reply
            // with Ret false gives FirmwareRetFail plus the device's code and message.
            if (bleComServer.SendData(18, j, out rsp, 1, 200, 20))
            {
                if (rsp.Ret)
                {
                    if (!string.IsNullOrEmpty(rsp.Value))
                    {
                        value = rsp.Value;
                    }
                }
                else
                {
                    // Error text is the description, then ErrCode, then a space and a newline,
                    // then ErrMsg.
                    error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail) + rsp.ErrCode + " \n" + rsp.ErrMsg;
                    return false;
                }
            }
            else
            {
                error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull);
                return false;
            }
            return true;
        }

        /// <summary>
        /// mac is cleared before the request, so on any failure the caller's variable ends up empty
        /// rather than keeping its old value.
        /// </summary>
        public bool ReadPcbaMac(ref string mac, out AuthResultModel retMsg)
        {
            retMsg = null;
            mac = string.Empty;
            bleComServer.ConnectEntity.ClearBuffer();
            // This request has no body (null payload). Only the typed ReadMacRsp is inspected.
            if (bleComServer.SendData<object, ReadMacRsp>(19, null, out ReadMacRsp ret, 3, 3, 300))
            {
                if (ret.Ret)
                {
                    mac = ret.Mac;
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            // Reached only when SendData itself fails, as opposed to the device answering with Ret
            // false.
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// Registers the device's MAC against the token held in authInfo. The cloud reply is handed
        /// back through authRsp even when registration fails, so the caller can inspect it.
        /// </summary>
        public bool TokenRegister(AuthInfoModel authInfo, string mac, out AuthResultModel retMsg, out TokenAuthRsp authRsp, string sn = "")
        {
            string tokenId = authInfo.m_tokenInfo.result.id;
            retMsg = null;
            TokenAuthReq req = new TokenAuthReq()
            {
                tokenId = tokenId,
                mac = mac,
                sftVersion = CalrebexCloudIf.SftVersion,
            };
            // sn is sent only when given; otherwise the request goes out without it.
            if (!string.IsNullOrEmpty(sn))
            {
                req.sn = sn;
            }
            authRsp = CalrebexCloudIf.TokenAuth(req, "1.0");
            if (authRsp == null)
            {
                // A null reply is treated as a network problem, while a reply with success false
                // passes the cloud's own errorMsg through.
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            else if (authRsp.success)
            {
                // The test log is reported with the uuid the cloud assigned, before true is
                // returned.
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, authRsp.result.uuid);
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, authRsp.errorMsg);
            }
        }

        /// <summary>
        /// Writes the cloud-issued access key, uuid and MAC into the device config, then reads the
        /// config back and compares each field. The MAC is stored through GetReverseMac and run
        /// back through it on read before comparing with cloudMac.
        /// </summary>
        public bool WriteAndCheckConfig(string cloudAccessKey, string cloudUuid, string cloudMac, out AuthResultModel retMsg)
        {
            retMsg = null;
            dynamic j = new ExpandoObject();
            j.auzkey = cloudAccessKey;
            j.uuid = cloudUuid;
            j.mac = FunctionHelper.GetReverseMac(cloudMac);
            j.prod_test = false;
            j.pid = null;
            BaseRsp authRsp;
            // The write must both get a reply and report Ret true before any read-back is
            // attempted.
            if (bleComServer.SetConfigInfo(j, out authRsp, 3, 20, 300))
            {
                if (authRsp.Ret)
                {
                    GetConfigInfoRsp config;
                    if (bleComServer.GetConfigInfo(out config, 1, 6, 1000))
                    {
                        if (config.Ret)
                        {
                            // Checks run in the order access key, uuid, MAC. The first mismatch is
                            // reported with both the written and the read value.
                            if (config.Auzkey != cloudAccessKey)
                            {
                                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfigCheckFail, out retMsg, $"Write AccessKey:{cloudAccessKey},Read AccessKey{config.Auzkey}");
                            }
                            if (config.Uuid != cloudUuid)
                            {
                                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfigCheckFail, out retMsg, $"Write Uuid:{cloudUuid},Read Uuid{config.Uuid}");
                            }
                            // An empty MAC in the read-back skips the MAC comparison, so such a
                            // config still passes.
                            if (!string.IsNullOrEmpty(config.Mac) && FunctionHelper.GetReverseMac(config.Mac) != cloudMac)
                            {
                                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadConfigCheckFail, out retMsg, $"Write Mac:{cloudMac},Read Mac{config.Mac}");
                            }
                            return true;
                        }
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                // WriteAuthConfFail marks a failure in the write stage, while ReadAuthConfFail
                // marks one in the read-back stage.
                string failMsg = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail);
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, failMsg);
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// Asks the cloud to confirm the token-based authorization. tokenId and sftVersion come
        /// from authCheckReq, and the uuid, key and MAC come from the arguments. Only the success
        /// flag is checked here.
        /// </summary>
        public bool TokenCloudCheck(string uuid, string auzkey, string mac, CloudAuthReqModel authCheckReq, out TokenAuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            TokenAuthValidateReq validateReq = new TokenAuthValidateReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = uuid,
                accessKey = auzkey,
                sftVersion = authCheckReq.sftVersion,
                mac = mac
            };

            validateRsp = CalrebexCloudIf.TokenAuthValidate(validateReq, "1.0");
            if (validateRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            else if (validateRsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp.errorMsg);
        }

        /// <summary>
        /// Resolves the MAC for an SN. With isMultiFirmware set, it simply takes macs[0] with no
        /// cloud call, and fails when macs is null or empty. Otherwise it queries the cloud by SN.
        /// </summary>
        public bool GetMacFromPMS(string tokenId, string sn, ref string mac, out AuthResultModel retMsg, bool isMultiFirmware = false, string[] macs = null)
        {
            retMsg = null;
            string workOrderId = string.Empty;
            if (isMultiFirmware)
            {
                if (macs == null || macs.Length == 0)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.MultiFirmMacFail));
                }
                mac = macs[0];
                return true;
            }
            GetWorkOrderByTokenIdReqParas woreq = new GetWorkOrderByTokenIdReqParas
            {
                tokenId = tokenId
            };
            // A failed work-order lookup is not an error: workOrderId stays empty and the MAC
            // query still goes out with it.
            var wores = CalrebexCloudIf.GetWorkOrderByTokenId(woreq, "1.0");
            if (wores != null && wores.success)
            {
                workOrderId = wores.result;
            }
            // The query searches by SN and asks for at most one record.
            QueryMacSNReqParas_2 req = new QueryMacSNReqParas_2
            {
                tokenId = tokenId,
                orderCode = workOrderId,
                keyType = "sn",
                key = sn,
                limit = 1,
                printed = ""
            };
            var rsp = CalrebexCloudIf.QueryMacSN(req, "2.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            else if (!rsp.success)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, "查询mac接口返回错误信息：" + rsp.errorCode + "，" + rsp.errorMsg);
            }
            else if (rsp.result == null || rsp.result.totalCount == 0)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg, "查询mac接口mac数据为空");
            }
            // The mac field may hold several addresses separated by commas, and only the first is
            // used: "A,B" yields "A". A value with no comma is returned whole.
            mac = rsp.result.datas[0].mac.Split(',')[0];
            return true;
        }

        /// <summary>
        /// Requests cloud authorization for a work order from the data in authInfo.cloudAuthReq.
        /// nodeCode is sent as stationCode, and muid and chipId go out empty.
        /// </summary>
        public bool WorkOrderCloudAuth(AuthInfoModel authInfo, string mac, out AuthRsp authRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            AuthReq authReq = new AuthReq()
            {
                requestId = authInfo.cloudAuthReq.requestId,
                stationCode = authInfo.cloudAuthReq.nodeCode,
                tokenId = authInfo.cloudAuthReq.tokenId,
                sn = authInfo.cloudAuthReq.sn,
                mac = mac,
                muid = "",
                chipId = "",
                sftVersion = authInfo.cloudAuthReq.sftVersion
            };
            authRsp = CalrebexCloudIf.Auth(authReq, "2.0");
            // The `?.success != true` test catches both a null reply and success false. The
            // message then picks the network hint for null and errorMsg otherwise.
            if (authRsp?.success != true)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, authRsp == null ? CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet) : authRsp.errorMsg);
            }
            // As in TokenRegister, the log is reported with the assigned uuid before success is
            // returned.
            FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, authRsp.result.uuid);
            return true;
        }

        /// <summary>
        /// Asks the cloud to confirm the uuid, MAC and access key written for this work order.
        /// validateRsp is returned in every case.
        /// </summary>
        public bool WorkOrderCloudAuthValidate(AuthInfoModel authInfo, string cloudUuid, string cloudMac, string cloudAccessKey, out AuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            AuthValidateReq req = new AuthValidateReq
            {
                requestId = authInfo.cloudAuthReq.requestId,
                tokenId = authInfo.cloudAuthReq.tokenId,
                sn = authInfo.cloudAuthReq.sn,
                uuid = cloudUuid,
                muid = "",
                mac = cloudMac,
                accessKey = cloudAccessKey,
                chipId = "",
                sftVersion = authInfo.cloudAuthReq.sftVersion,
                nodeCode = authInfo.cloudAuthReq.nodeCode
            };
            validateRsp = CalrebexCloudIf.AuthValidate(req, "1.0");
            if (validateRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            // Unlike TokenCloudCheck, a call that succeeds but whose inner result.result is false
            // still counts as a failure, and it is reported with errorMsg.
            if (!validateRsp.success || !validateRsp.result.result)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp.errorMsg);
            }
            return true;
        }
    }
}
