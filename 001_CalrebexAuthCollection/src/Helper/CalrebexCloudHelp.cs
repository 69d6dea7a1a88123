/*
 * Wraps calls to the ElleLin.CalrebexCloudIf cloud client for a device authorization and
 * production flow. Most static methods build a request from their arguments, call one cloud
 * interface with a fixed version string, and reduce the reply to a bool. In the common pattern, a
 * null reply is reported with the PleaseCheckNet description, a reply with success set returns
 * true, and any other reply hands its errorMsg and a method-specific AuthMsgCode to
 * FunctionHelper.ReturnMessage, which must assign the out AuthResultModel. Payloads reach the
 * caller through ref or out parameters, so they can be read after a true result. The class keeps
 * no fields, so no state is shared between calls.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.CloudModel;
using Calrebex.AuthCollection.Conf;
using ElleLin;

namespace Calrebex.AuthCollection.Helper
{
    /// <summary>
    ///     云端接口
    /// </summary>
    public class CalrebexCloudHelp
    {
        /// <summary>
        ///     是否支持写入homekit
        /// </summary>
        public static bool isSupportWriteHomeKit(string OrderCode, out int Code)
        {
            Code = -1;
            QueryWorkOrderSupportHomekitReq QueryReq = new QueryWorkOrderSupportHomekitReq
            {
                orderCode = OrderCode
            };
            // Only the order code is sent, to interface version 1.0; on success the cloud's bool
            // result is passed straight back as the answer.
            QueryWorkOrderSupportHomekitRsp QueryRsp =
                ElleLin.CalrebexCloudIf.QueryWorkOrderSupportHomekit(QueryReq, "1.0");
            // A null response, when the cloud is unreachable, counts as a failed query and sets
            // Code. Code stays -1 whenever the result is returned, including a
            // false result, so -1 means the query itself succeeded.
            if (QueryRsp?.success == true)
            {
                return QueryRsp.result;
            }
            Code = AuthMsgCode.QuerySupportHomeKitFail;
            return false;
        }

        /// <summary>
        ///     获取HomeKit
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetHomekit(string sn, ref GetHomeKitDataRsp rsp, out AuthResultModel retMsg)
        {
            // retMsg starts as null, so a caller that gets true always sees null here; only the
            // failure paths assign a message through FunctionHelper.ReturnMessage.
            retMsg = null;
            var req = new GetHomeKitDataReq();
            req.sn = sn;
            // rsp is replaced by the cloud reply even when the call fails, so whatever the caller
            // passed in through ref is lost; on a failed reply the object still holds the cloud's
            // errorMsg.
            rsp = CalrebexCloudIf.GetHomeKitData(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetHomeKitFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            // Only the success flag is checked; the HomeKit payload itself is not inspected here,
            // so the caller must check the fields it needs.
            if (rsp.success)
            {
                return true;
            }
            // rsp.errorMsg becomes the message text, while the code stays GetHomeKitFail for both
            // the null case and the cloud-refusal case, so retMsg's text is what tells them apart.
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetHomeKitFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     通过uuid获取HomeKit
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetHomekitByUuid(string uuid, ref GetHomeKitDataRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new GetHomeKitDataByUuidReq();
            req.uuid = uuid;
            // Same shape as GetHomekit and the same response type, but the device is looked up by
            // uuid through the GetHomeKitDataByUuid interface instead of by sn.
            rsp = CalrebexCloudIf.GetHomeKitDataByUuid(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetHomeKitFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetHomeKitFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     校验homekit接口
        /// </summary>
        /// <param name="req"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool CheckHomekit(ReportHomekitDataUsedReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Reports to the cloud that the HomeKit data in req was used, at interface version
            // 1.0; the caller builds the whole request, and nothing is added here.
            var rsp = CalrebexCloudIf.ReportHomekitDataUsed(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CheckHomeKitFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.CheckHomeKitFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     校验homekit接口
        /// </summary>
        /// <param name="req"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool CheckHomekitToken(ReportHomekitDataUsedReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Identical to CheckHomekit except that the same ReportHomekitDataUsed interface is
            // called with version 2.0, so the two methods differ only in which interface version
            // the cloud applies to req.
            var rsp = CalrebexCloudIf.ReportHomekitDataUsed(req, "2.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CheckHomeKitFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.CheckHomeKitFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     是否支持写入
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="ffsPid"></param>
        /// <param name="Code"></param>
        /// <returns></returns>
        public static bool isSupportWriteFFS(string orderCode,out string ffsPid, out int Code)
        {
            ffsPid = string.Empty;
            // -1 is kept on a true result, so a non-negative code signals a failed check or an
            // unsupported order, much as in isSupportWriteHomeKit.
            Code = -1;
            // The request is an ExpandoObject carrying a single orderCode member, passed as a
            // dynamic type argument to the generic remote call, so no dedicated request class is
            // needed.
            dynamic supportMap = new System.Dynamic.ExpandoObject();

            supportMap.orderCode = orderCode;

            // Calls the named remote interface s.pt.dev.production.getFfsOrderConfig at version
            // 1.0 and maps the reply onto SupportFFSRsp.
            SupportFFSRsp rsp = CalrebexCloudIf.CallRemoteInterfaceV1<dynamic, SupportFFSRsp>(supportMap, "s.pt.dev.production.getFfsOrderConfig", "1.0");
            if (rsp == null)
            {
                // Unlike the HomeKit check, a null reply sets Code to the general
                // CommonMsgCode.PleaseCheckNet value rather than an FFS-specific code.
                Code = CommonMsgCode.PleaseCheckNet;
                return false;
            }

            if (rsp.success)
            {
                // needFFS is compared as the string "1"; any other value, or a null result object,
                // falls through to the not-supported branch, and ffsPid stays empty.
                if (rsp.result?.needFFS == "1")
                {
                    ffsPid = rsp.result.ffsPID;
                    return true;
                }

                // A successful query whose order does not need FFS returns the same
                // FFSSupportReqFail code as a cloud refusal, so Code alone cannot tell "not
                // required" from "request rejected".
                Code = AuthMsgCode.FFSSupportReqFail;
                return false;
 
            }
            Code = AuthMsgCode.FFSSupportReqFail;
            return false;
        }

        /// <summary>
        /// 通过sn获取 ffs key
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="sn"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetFfsBySn(string orderCode, string sn, out GetFFSInfoRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // orderCode and sn travel in one ExpandoObject; the reply, including key data on
            // success, is exposed to the caller through the out rsp.
            dynamic GetFfsMap = new System.Dynamic.ExpandoObject();
            GetFfsMap.orderCode = orderCode;
            GetFfsMap.sn = sn;
            rsp = CalrebexCloudIf.CallRemoteInterfaceV1<dynamic, GetFFSInfoRsp>(GetFfsMap, "s.pt.production.getFfsBySn", "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            var msgErr = rsp.errorMsg;
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetFfsFail, out retMsg, msgErr);
        }

        /// <summary>
        /// 是否支持电信三元组信息
        /// </summary>
        /// <param name="orderCode"></param>
        /// <returns></returns>
        public static bool isSupportTelecomInfo(string orderCode, out AuthResultModel retMsg)
        {
            // There are three outcomes: true with retMsg null, false with retMsg still null when
            // the cloud says the order has no telecom data, and false with retMsg set on a network
            // or cloud failure; a caller must test retMsg to tell the two false cases apart.
            retMsg = null;
            var req = new TelecomSupportByOrderReq
            {
                OrderCode = orderCode
            };
            var rsp = CalrebexCloudIf.CallRemoteInterfaceV1<TelecomSupportByOrderReq,TelecomSupportByOrderRsq>(req, "s.pt.dev.telecom.support.by.ordercode", "1.0");
            if (rsp == null)
            {
                // The null-reply path uses the general PleaseCheckNet value as the result code,
                // with an empty message string, instead of pairing GetTelecomFail with the network
                // description as the other methods do.
                return FunctionHelper.ReturnMessage(CommonMsgCode.PleaseCheckNet, out retMsg, "");
                
            }
            if (rsp.success)
            {
                // rsp.result is a bool support flag, so a successful reply saying "not supported"
                // ends here without touching retMsg.
                if (rsp.result)
                {
                    return true;
                }
                return false;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetTelecomFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        /// 获取电信三元组
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetTelecomResInfo(string sn, ref TelecomResinfoRsp rsp,out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new TelecomResInfoReq
            {
                Sn = sn
            };
            // Fetches the device's telecom data by sn at version 1.0; rsp is overwritten with the
            // reply, which is null when nothing came back.
            rsp = CalrebexCloudIf.CallRemoteInterfaceV1<TelecomResInfoReq, TelecomResinfoRsp>(req,
                "s.pt.dev.telecom.getTelecomResBySn", "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetTelecomFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetTelecomFail, out retMsg, rsp.errorMsg);
        }

        public static BaseResponse CheckKey(KeyCheckReq info)
        {
            // Returns the raw BaseResponse from the key check interface with no null or success
            // test, so callers must handle both themselves.
            return ElleLin.CalrebexCloudIf.CallRemoteInterfaceV1<KeyCheckReq, BaseResponse>(info,
                "s.pt.dev.production.key.check", "1.0");
        }

        /// <summary>
        ///     获取配网、授权数据
        /// </summary>
        /// <param name="sl"> 厂测等级  1 终厂期厂测头部直写 2厂测前头部直写 GT32</param>
        /// <param name="req"></param>
        /// <param name="publicKeyRsp"></param>
        /// <param name="deviceAuthResAssignRsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetDeviceAuthResAssign(int sl, DeviceAuthResAssignReq req, PublicKeyRsp publicKeyRsp,
            ref DeviceAuthResAssignRsp deviceAuthResAssignRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The extension parameters combine the factory-test level sl with the public key data
            // taken from publicKeyRsp.Value, a JSON string that is parsed into PublicKeyValue.
            ExtParamModel extParam = new ExtParamModel();
            extParam.sl = sl;
            // With no publicKeyRsp or no Value, publicKeyMatter becomes an empty string; if Value
            // parses to null, the ?. gives null instead of an empty string.
            extParam.publicKeyMatter = publicKeyRsp?.Value == null
                ? ""
                : JsonConvert.DeserializeObject<PublicKeyValue>(publicKeyRsp?.Value)?.publicKeyMatter;
            // The CRC follows the same null rules but falls back to 0. For a Value holding
            // publicKeyMatter "abc" and crc32PublicKeyMatter 123, both fields are copied as they
            // are; with no Value the pair is "" and 0.
            if (publicKeyRsp?.Value == null)
            {
                extParam.crc32PublicKeyMatter = 0;
            }
            else
            {
                // Value is parsed again here, once for the null test and once for the field, so
                // each call of this method parses the same JSON up to three times.
                extParam.crc32PublicKeyMatter = JsonConvert.DeserializeObject<PublicKeyValue>(publicKeyRsp?.Value) == null ? 
                    0 : 
                    JsonConvert.DeserializeObject<PublicKeyValue>(publicKeyRsp?.Value).crc32PublicKeyMatter;
            }
            // The serialized ExtParamModel overwrites any extParam already set on the caller's req
            // object, so the request passed in is changed by this call.
            req.extParam = JsonConvert.SerializeObject(extParam);
            // The reply is written back through ref even when it is null or unsuccessful.
            deviceAuthResAssignRsp = CalrebexCloudIf.GetDeviceAuthResAssign(req, "1.0");
            if (deviceAuthResAssignRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (deviceAuthResAssignRsp.success)
            {
                return true;
            }

            // The failure text puts the localized description of GetResAssignFail before the
            // cloud's errorMsg, for example "<description>:<errorMsg>", so retMsg's message
            // carries both the step and the cloud's reason.
            var msgErr = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.GetResAssignFail) + ":" + deviceAuthResAssignRsp.errorMsg;
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetResAssignFail, out retMsg, msgErr);
        }

        /// <summary>
        /// 获取cloud错误码详细信息接口
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetErrorMsg(string code)
        {
            string msg = "";
            var req = new GetErrorCodeInfoReq();
            req.code = code;
            // Only Chinese maps to "zh"; every other LanguageType value asks the cloud for "en"
            // text.
            if (AuthBaseInfo.CurrentLanguage == LanguageType.Chinese)
            {
                req.lang = "zh";
            }
            else
            {
                req.lang = "en";
            }

            var rsp = ElleLin.CalrebexCloudIf.GetErrorCodeInfo(req, "1.0");
            if (rsp == null)
            {
                // Never returns null: on a network failure the text is the GetErrCodeFail
                // description joined by ":" to the PleaseCheckNet description.
                msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.GetErrCodeFail) + ":" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet);
            }
            else if (rsp.success)
            {
                // On success the text is "<code>: <desc>" built from the cloud's record, for
                // example "1001: description", with a space after the colon unlike the failure
                // branches.
                msg = rsp.result.code + ": " + rsp.result.desc;
            }
            else
            {
                msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.GetErrCodeFail) + ":" + rsp.errorMsg;
            }
            return msg;
        }

        /// <summary>
        ///     向cloud上报sn
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static bool ReportSn(string orderCode, string sn, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Queries the MAC/SN record at version 2.0 using the sn as the key; a successful query
            // counts as the sn being reported, and the reply's data is not inspected.
            var queryReq = new QueryMacSNReqParas
            {
                orderCode = orderCode,
                keyType = "sn",
                key = sn
            };
            var rsp = CalrebexCloudIf.QueryMacSN(queryReq, "2.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CheckSNReportFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.CheckSNReportFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     向cloud上报IMEI，wifi-gsm模组用
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="sn"></param>
        /// <param name="imei"></param>
        /// <returns></returns>
        public static bool ReportImei(string orderCode, string sn, string imei, out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new ReportIMEIReq
            {
                orderCode = orderCode,
                sn = sn,
                imei = imei
            };
            // The order code, sn and IMEI are sent together in one request, so the cloud links the
            // IMEI to that sn on that order.
            ReportIMEIRsp rsp = CalrebexCloudIf.ReportIMEI(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.IMEIReportFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.IMEIReportFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     校验SN是否已经上报到cloud
        /// </summary>
        /// <param name="orderCode"> 工单</param>
        /// <param name="sn"> Sn</param>
        /// <returns></returns>
        public static bool ReportSnCheck(string orderCode, string sn, out AuthResultModel retMsg)
        {
            retMsg = null;
            var queryReq = new QueryMacSNReqParas
            {
                orderCode = orderCode,
                keyType = "sn",
                key = sn
            };
            // Builds the same request as ReportSn and treats any successful query as confirmation;
            // like ReportSn, it does not look at the returned records.
            var rsp = CalrebexCloudIf.QueryMacSN(queryReq, "2.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CheckSNReportFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.CheckSNReportFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     向cloud校验IMEI是否上报成功，wifi-gsm模组用
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="imei"></param>
        /// <param name="sn"></param>
        /// <returns></returns>
        public static bool ReportImeiCheck(string orderCode, string sn, string imei, out AuthResultModel retMsg)
        {
            retMsg = null;
            var queryReq = new QueryMacSNReqParas
            {
                orderCode = orderCode,
                keyType = "sn",
                key = sn
            };
            // The lookup is by sn, not by IMEI; the check then compares the IMEI stored on the
            // first record returned with the one given.
            var rsp = CalrebexCloudIf.QueryMacSN(queryReq, "2.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CheckIMEIReportFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                // The comparison is ordinal and case-sensitive; a null first record yields null
                // and fails the match unless imei is also null. A match returns true with retMsg
                // null.
                if (rsp.result.datas[0]?.imei != imei)
                {
                    // A mismatch keeps the CheckIMEIReportFail code but uses the ImeiCheckFail
                    // description as its message, so the text shows the IMEI differed rather than
                    // that the call failed.
                    return FunctionHelper.ReturnMessage(AuthMsgCode.CheckIMEIReportFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ImeiCheckFail));
                }
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.CheckIMEIReportFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     获取本地签名授权数据
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="tokenid"></param>
        /// <param name="hash"> 第三方密钥</param>
        /// <returns></returns>
        public static bool GetDeviceLocalSignfAssign(string uuid, string tokenid,string hash, ref DeviceAuthResAssignRsp deviceAuthResAssignRsp,out AuthResultModel retMsg)
        {
            retMsg = null;
            // The extension parameter is a JSON object holding only the hash, the third-party key,
            // unlike GetDeviceAuthResAssign, which sends sl and public key fields.
            dynamic data = new System.Dynamic.ExpandoObject();
            data.hash = hash;

            var req = new DeviceAuthResAssignReq
            {
                uuid = uuid,
                tokenId = tokenid,
                extParam = JsonConvert.SerializeObject(data)
            };
            // Uses the same GetDeviceAuthResAssign cloud interface as the provisioning data
            // request, keyed here by uuid and tokenId instead of a caller-built request.
            deviceAuthResAssignRsp = CalrebexCloudIf.GetDeviceAuthResAssign(req, "1.0");
            if (deviceAuthResAssignRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignResFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (deviceAuthResAssignRsp.success)
            {
                return true;
            }

            // As in GetDeviceAuthResAssign, the message puts the step's own description before the
            // cloud's errorMsg.
            var msgErr = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.GetLocalSignResFail) + ":" + deviceAuthResAssignRsp.errorMsg;
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignResFail, out retMsg, msgErr);
        }

        /// <summary>
        /// 获取云端pin
        /// </summary>
        /// <param name="tokenId"></param>
        /// <param name="uuid"></param>
        /// <param name="instruction"></param>
        /// <param name="pinCode"></param>
        /// <param name="pinHotspotNmae"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetNetPin(string tokenId, string uuid, string instruction, ref string pinCode, ref string pinHotspotNmae,out AuthResultModel retMsg)
        {
            retMsg = null;
            // The instruction is wrapped in a one-element ParaMode list because the request's
            // extParam is a list.
            ParaMode extparam = new ParaMode();
            extparam.instruction = instruction;
            List<ParaMode> paramList = new List<ParaMode>();
            paramList.Add(extparam);
            var req = new HPReq
            {
                tokenId = tokenId,
                uuid = uuid,
                extParam = paramList
            };
            var rsp = CalrebexCloudIf.GetHotSpotPin(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetCloudPinFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                // Both the pin and the hotspot name must be non-empty; a success reply missing
                // either is treated as a failure, and the ref outputs keep the caller's values.
                if (!string.IsNullOrEmpty(rsp.result?.pin_hotspot?.pin) &&
                    !string.IsNullOrEmpty(rsp.result?.pin_hotspot?.hotspotName))
                {
                    pinCode = rsp.result.pin_hotspot.pin;
                    pinHotspotNmae = rsp.result.pin_hotspot.hotspotName;
                    return true;
                }

                // This case is reported with the GetCloudPinNull description, so an empty pin
                // reply can be told apart from a network failure or a cloud refusal.
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetCloudPinFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.GetCloudPinNull));
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetCloudPinFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     获取mac数据
        /// </summary>
        /// <param name="queryReq"></param>
        /// <returns></returns>
        public static bool GetMacSn(QueryMacSNReqParas_2 queryReq, out QueryMacSNRspParas_2 queryRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The caller builds the whole query; unlike the other methods here, the failure
            // messages below are fixed Chinese text rather than a CodeDescription lookup.
            queryRsp = CalrebexCloudIf.QueryMacSN(queryReq, "2.0");
            if (queryRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg,
                    "查询mac接口mac数据为空");
            }
            if (queryRsp.success)
            {
                return true;
            }
            // The message adds the cloud's errorCode and errorMsg after a fixed Chinese prefix,
            // separated by a full-width comma.
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadMacFail, out retMsg,
                "查询mac接口返回错误信息：" + queryRsp.errorCode + "，" + queryRsp.errorMsg);
        }

        /// <summary>
        ///     通过tokenide获取sn
        /// </summary>
        /// <param name="tokenId"></param>
        /// <param name="sn"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetTokenSn(string tokenId, ref string sn, out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new TokenSnReq()
            {
                tokenId = tokenId
            };
            // Asks the cloud to assign an sn to the token; on success the sn is the reply's result
            // string.
            TokenSnRsp rsp = CalrebexCloudIf.TokenSnAssign(req, "1.0");
            if (rsp == null)
            {
                // A null reply gives an empty message, so only the AssignTokenSnFail code reports
                // the failure.
                return FunctionHelper.ReturnMessage(AuthMsgCode.AssignTokenSnFail, out retMsg, "");
            }
            if (rsp.success)
            {
                sn = rsp.result;
                return true;
            }
            // The message starts with a full-width colon, then errorCode, a full-width comma and
            // errorMsg, for example "：500，msg", which suits text that follows a code description.
            return FunctionHelper.ReturnMessage(AuthMsgCode.AssignTokenSnFail, out retMsg,
                "：" + rsp.errorCode + "，" + rsp.errorMsg);
        }

        /// <summary>
        ///     获取私有mac
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="tokenId"></param>
        /// <param name="sn"></param>
        /// <param name="mac"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetPrivateMAC(string orderId, string tokenId, string sn, ref string mac, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Looks up a single record (offset 0, limit 1) for the sn within the order and token,
            // with an empty printed filter.
            var queryReq = new QueryMacSNReqParas
            {
                orderCode = orderId,
                tokenId = tokenId,
                keyType = "sn",
                key = sn,
                printed = "",
                offset = 0,
                limit = 1

            };
            var rsp = CalrebexCloudIf.QueryMacSN(queryReq, "2.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetThreadBleMacFail, out retMsg, "查询mac接口mac数据为空");
            }
            if (rsp.success)
            {
                // Only the first public MAC of the first record is used; if public_mac is null,
                // the method still returns true and mac keeps the value the caller passed in.
                if (rsp.result.datas[0].macMap.public_mac != null)
                {
                    mac = rsp.result.datas[0].macMap.public_mac[0];
                }
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetThreadBleMacFail, out retMsg,
                "：" + rsp.errorCode + "，" + rsp.errorMsg);
        }

        /// <summary>
        ///     通过uuid获取SN，token
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool UuidGetSn_Token(string uuid, ref GetFFSTokenRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new FFSGetReq();
            req.uuid = uuid;
            // Fetches the sn and token data for a uuid through the TokenFFSGet interface; the
            // reply is written back through ref in every case.
            rsp = CalrebexCloudIf.TokenFFSGet(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            // Concatenating with "" turns a null errorMsg into an empty string rather than passing
            // null as the message.
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg,
                "" + rsp.errorMsg);
        }

        /// <summary>
        ///     获取tokenmacrule
        /// </summary>
        public static GetTokenMacRuleResponse GetTokenMacRule(GetTokenMacRuleRequest req)
        {
            // Unlike most methods here, it calls CallRemoteInterface rather than
            // CallRemoteInterfaceV1 and returns the response as is, leaving null and success
            // checks to the caller.
            return CalrebexCloudIf.CallRemoteInterface<GetTokenMacRuleRequest, GetTokenMacRuleResponse>(req,
                "m.pms.tool.token.rule.get", "1.0");
        }

        /// <summary>
        ///     证书信息
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="tokenid"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetCertificateInfo(string uuid, string tokenid, ref DeviceCertificateByUuidRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            var request = new DeviceCertificateByUuidReq
            {
                uuid = uuid,
                tokenId = tokenid
            };
            // The certificate is looked up by uuid together with tokenId, and the reply is written
            // back through ref whether or not it succeeds.
            rsp = CalrebexCloudIf.GetDeviceCertificateByUuid(request, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetCertificateFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetCertificateFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     扫地机签名
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="hash"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetSweeperSign(string uuid, string hash, ref GetSweeperSignRspParas rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new GetSweeperSignReqParas();
            req.uuid = uuid;
            req.hash = hash;
            // Sends the uuid and the hash to sign; on success the caller reads the signature from
            // rsp.
            rsp = CalrebexCloudIf.GetSweeperSign(req, "1.0");
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetSweeperSignFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetSweeperSignFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        ///     获取门锁开机画面
        /// </summary>
        /// <param name="tokenid"></param>
        /// <param name="instruction"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool GetResFileByInstructionAndToken(string tokenid, string instruction, ref GetResByInstructionRsq rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            var req = new GetResByInstructionReq();
            req.tokenId = tokenid;
            req.instruct = instruction;
            // The instruction string chooses which resource file comes back for the token; the
            // reply replaces rsp through ref.
            rsp = CalrebexCloudIf.GetResByInstruction(req, "1.0");
            if (rsp == null)
            {
                // Only the null-reply path depends on the instruction: "lock_boot_pic" reports
                // GetDoorLockBootPicFail, and any other instruction reports GetDoorLockFileFail.
                var code = instruction == "lock_boot_pic"
                    ? AuthMsgCode.GetDoorLockBootPicFail
                    : AuthMsgCode.GetDoorLockFileFail;
                return FunctionHelper.ReturnMessage(code, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetCertificateFail, out retMsg, rsp.errorMsg);
        }

    }
}
