/*
 * Writes cloud-issued authorization settings into a module's firmware over WifiComServer, reads
 * those settings back and checks the product id, and runs the cloud lookups and validations for
 * the module. Each method returns a bool and leaves retMsg null on success; on failure it fills
 * retMsg through FunctionHelper.ReturnMessage with a method-specific AuthMsgCode and a
 * description, then returns false. A null cloud reply is reported as a network problem, a false
 * firmware call as FirmwareRetNull, and a firmware reply with Ret false as FirmwareRetFail. The
 * values flow between methods by shape: GetImeiAndPsk yields the IMEI and PSK that SetConfig_2
 * takes, and GetConfig fills the ConfigInfoReqAndRsp that KeyCheck and the cloud checks read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using ElleLin;
using Calrebex.AuthCollection.Model.CloudModel;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Helper;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// API认证的业务类
    /// </summary>
    public partial class WifiAuthBll
    {

        /// <summary>
        /// 写Token设置信息  type = 2合并写
        /// </summary>
        /// <param name="tokenInfo"></param>
        /// <param name="rspParas"></param>
        /// <param name="enterTestModeRsp"></param>
        /// <param name="cloudIMEI"></param>
        /// <param name="cloudPSK"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetConfig_2(GetTokenInfoRspParas tokenInfo, CloudAuthRspModel rspParas, EnterTestModeRsp enterTestModeRsp, string cloudIMEI, string cloudPSK , out AuthResultModel retMsg)
        {
            // Only the failure branches below assign retMsg, so a true result always comes with a
            // null retMsg.
            retMsg = null;
            // An ExpandoObject gains a member only when one is assigned, so the optional fields
            // below (psk, pskKey, fac_pin) exist in the request only when their conditions hold.
            dynamic req = new ExpandoObject();
            req.imei = cloudIMEI;
            req.uuid = rspParas.result.uuid;
            // The type check is case-sensitive. "nb" and "gprs" may appear anywhere, the same
            // test the cloud checks below use, so both sides pick the same field.
            if (tokenInfo.result.type.Contains("nb") || tokenInfo.result.type.Contains("gprs")) {
                // The same accessKey goes under a different field name by module type: "nbiot" or
                // "gprs" give authkey, while "wifi" gives auzkey.
                req.authkey = rspParas.result.accessKey;
            }
            else {
                req.auzkey = rspParas.result.accessKey;
            }

            // The PSK is sent only when GetImeiAndPsk produced a non-empty one; GetImeiAndPsk
            // returns true with an empty PSK when checkPSK is false.
            if (!string.IsNullOrEmpty(cloudPSK)) {
                req.psk = cloudPSK;
            }
            // Either of these two conditions alone adds pskKey; when both hold, the second
            // assignment writes the same value again.
            if (enterTestModeRsp.IsPskkey) {
                req.pskKey = rspParas.result.pskKey;
            }
            if (enterTestModeRsp.SL != -1) {
                req.pskKey = rspParas.result.pskKey;
            }
            // fac_pin is only written for "nb" types whose pidBindingRelation is 2. For example,
            // type "nbiot" with relation 2 sends productId, while a "wifi" type never sends
            // fac_pin.
            if (tokenInfo.result.type.Contains("nb"))
            {
                if (tokenInfo.result.pidBindingRelation == 2)
                {
                    req.fac_pin = tokenInfo.result.productId;
                }
            }
            // The numeric arguments are passed through to WifiComServer unchanged; a false return
            // means no usable reply, while a reply with Ret false means the firmware refused the
            // write.
            if (WifiComServer.SetConfigInfo(req, out BaseRsp ret, 1, 50, 90))
            {
                if (ret.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }


        /// <summary>
        /// 获取Imei和Psk
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="sn"></param>
        /// <param name="cloudIMEI"></param>
        /// <param name="cloudPSK"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetImeiAndPsk(string orderCode, string tokenId, string sn, bool checkPSK, out string cloudIMEI, out string cloudPSK, out AuthResultModel retMsg)
        {
            // The outputs start as empty strings so early failures leave no null; the success path
            // may still assign null from the lookup.
            cloudIMEI = "";
            cloudPSK = "";
            retMsg = null;

            // Looks up the printed record whose SN matches, asking for at most one record from
            // offset 0, so only the first match is used.
            QueryMacSNReqParas_2 queryReq = new QueryMacSNReqParas_2() {
                orderCode = orderCode,
                tokenId = tokenId,
                keyType = "sn",
                key = sn,
                limit = 1,
                printed = "Y",
                offset = 0
            };
            // The "2.0" argument selects the version passed to the cloud interface for this query.
            var ret = CalrebexCloudIf.QueryMacSN(queryReq, "2.0");
            // A null reply means the call itself got no answer, so the user is pointed at the
            // network rather than at the data.
            if (ret == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetImeiAndPskFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else
            {
                if (ret.success)
                {
                    // If datas is null or empty, both outputs become null, and the IsNullOrEmpty
                    // test below then reports a missing IMEI.
                    cloudIMEI = ret.result.datas?.FirstOrDefault()?.imei;
                    cloudPSK = ret.result.datas?.FirstOrDefault()?.psk;
                    if (string.IsNullOrEmpty(cloudIMEI))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.GetImeiAndPskFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.GetIMEIFail), false);
                    }
                    else if (checkPSK && string.IsNullOrEmpty(cloudPSK))
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.GetImeiAndPskFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.GetPskFail), false);
                    }
                    else return true;
                }
                else
                {
                    // A missing cloud error text becomes an empty message instead of a null.
                    string msg = ret.errorMsg ?? "";
                    return FunctionHelper.ReturnMessage(AuthMsgCode.GetImeiAndPskFail, out retMsg, msg, false);
                }
            }
        }

        /// <summary>
        /// 获取Config
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool GetConfig(ref ConfigInfoReqAndRsp rsp, string productId, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The receive buffer is cleared first so bytes left over from earlier exchanges are
            // not read as this reply.
            WifiComServer.ConnectEntity.ClearBuffer();
            // GetConfigInfo assigns rsp through out, so whatever the caller passed in by ref is
            // replaced with the firmware's reply.
            if (WifiComServer.GetConfigInfo(out rsp, 1, 60, 50))
            {
                if (rsp.Ret)
                {
                    // The product id is compared only when the firmware reports Check_pin or
                    // Check_pid; otherwise any successful read passes.
                    if (rsp.Check_pin || rsp.Check_pid)
                    {
                        // With an empty productId no comparison is made, and the method returns
                        // true whether or not Fac_pin is empty.
                        if (string.IsNullOrEmpty(productId))
                        {
                            if (string.IsNullOrEmpty(rsp.Fac_pin))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // This is an exact, case-sensitive string match: Fac_pin "abc" against
                            // productId "abc" passes, while "ABC" fails.
                            if (rsp.Fac_pin != productId)
                            {
                                // The error text carries both the firmware value and the token
                                // value so the mismatch can be seen from the message alone.
                                string errorInfo = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ProductIdCheckFail) + "：固件返回值为+ " + rsp.Fac_pin + " +  Token值为 + " + productId;
                                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, errorInfo, false);
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }

            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// Key Check
        /// </summary>
        /// <param name="rsp"></param>
        /// <returns></returns>
        public bool KeyCheck(EnterTestModeRsp rsp, string productId, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp, out AuthResultModel retMsg, string SLPSK = "")
        {
            retMsg = null;
            KeyCheckReq req = new KeyCheckReq()
            {
                keys = new List<KeysItem>(),
            };
            // Below 3, the uuid is rebuilt by joining productId and the MAC, so "p1" and "AABB"
            // give "p1AABB". At 3 or more, the uuid stored in the firmware config is used.
            if (rsp.NeedWriteMac < 3)
            {
                req.uuid = productId + getMacAndMuidRsp.Mac;
            }
            else
            {
                req.uuid = configInfoRsp.Uuid;
            }

            // The PSK key comes from the config read back from firmware, so the cloud checks what
            // the module actually holds.
            if (rsp.IsPskkey)
            {
                KeysItem keysItem = new KeysItem()
                {
                    type = KeyType.psk,
                    val = configInfoRsp.PskKey
                };
                req.keys.Add(keysItem);
            }
            // The chipsl key needs both an SL other than -1 and a non-empty SLPSK; the default
            // empty SLPSK leaves it out.
            if (rsp.SL != -1 && !string.IsNullOrEmpty(SLPSK))
            {
                KeysItem keysItem = new KeysItem()
                {
                    type = KeyType.chipsl,
                    val = SLPSK
                };
                req.keys.Add(keysItem);
            }

            // With no keys to check, the method returns true without any cloud call.
            if (req.keys.Any())
            {
                // A null reply is treated as a network failure, and a failed reply passes the
                // cloud's errorMsg through unchanged.
                var ret = Helper.CalrebexCloudHelp.CheckKey(req);
                if (ret == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.KeyCheckFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
                }
                else
                {
                    if (ret.success)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.KeyCheckFail, out retMsg, ret.errorMsg, false);
                    }
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        ///  云端设备校验(含ChipId)，
        /// </summary>
        /// <returns></returns>
        public bool CloudCheckWithChipId(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp, AuthInfoModel authInfo, string chipId, out int successAmount, out AuthResultModel retMsg)
        {
            retMsg = null;
            successAmount = 0;
            AuthValidateReq req = new AuthValidateReq();
            // tokenId, requestId, sftVersion, sn and nodeCode are copied from the original cloud
            // auth request in authInfo.
            req.tokenId = authInfo.cloudAuthReq.tokenId;
            // A missing MAC is sent as an empty string instead of null.
            req.mac = getMacAndMuidRsp.Mac ?? "";
            req.requestId = authInfo.cloudAuthReq.requestId;
            // This uses the same type test as SetConfig_2, but reads the key back from the
            // firmware config (Authkey or Auzkey), so the cloud validates the stored key.
            if (authInfo.m_tokenInfo.result.type.Contains("nb") || authInfo.m_tokenInfo.result.type.Contains("gprs"))
            {
                req.accessKey = configInfoRsp.Authkey;
            }
            else
            {
                req.accessKey = configInfoRsp.Auzkey;
            }
            // If the firmware reports no hotspot name, "SmartLife" is sent; a missing password
            // becomes an empty string.
            req.wifiHotspotName = configInfoRsp.ApSsid ?? "SmartLife";
            req.wifiPassword = configInfoRsp.Appwd ?? "";
            req.sftVersion = authInfo.cloudAuthReq.sftVersion;
            req.sn = authInfo.cloudAuthReq.sn;
            req.nodeCode = authInfo.cloudAuthReq.nodeCode;
            req.chipId = chipId;
            // The chip model is lower-cased before the test, so "ESP32" matches. Other chips send
            // an empty muid.
            if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower().Contains("esp"))
            {
                req.muid = getMacAndMuidRsp.Muid ?? "";
            }
            else
            {
                req.muid = "";
            }
            // The productionId-plus-MAC uuid applies only to "wifi" types with NeedWriteMac below
            // 3, and it uses the MAC from the config reply. KeyCheck instead uses its productId
            // argument with the MAC from getMacAndMuidRsp, and has no type test.
            if (rsp.NeedWriteMac < 3 && authInfo.m_tokenInfo.result.type.Contains("wifi"))
            {
                req.uuid = authInfo.m_tokenInfo.result.productionId + configInfoRsp.Mac;
            }
            else
            {
                req.uuid = configInfoRsp.Uuid;
            }

            var ret = CalrebexCloudIf.AuthValidate(req, "1.0") ;
            if (ret == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else
            {
                if (ret.success)
                {
                    // successAmount is set only from a successful reply; every failure path leaves
                    // it at 0.
                    successAmount = ret.result.successAmount;
                    return true;
                }
                else
                {
                    // The cloud error is appended after the local description and a colon, so both
                    // appear in one message.
                    string info = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + ret.errorMsg;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, info, false);
                }
            }
        }

        /// <summary>
        ///  云端设备二次校验(含ChipId)
        /// </summary>
        /// <param name="rsp"></param>
        /// <param name="configInfoRsp"></param>
        /// <param name="getMacAndMuidRsp"></param>
        /// <param name="authInfo"></param>
        /// <param name="chipId"></param>
        /// <param name="successAmount"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool CloudSecondCheckWithChipId(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp, AuthInfoModel authInfo, string chipId, out int successAmount, out AuthResultModel retMsg)
        {
            retMsg = null;
            successAmount = 0;
            // The fields are filled the same way as in CloudCheckWithChipId, except that no
            // requestId is sent and AuthCheckNew is called instead of AuthValidate.
            AuthCheckReq req = new AuthCheckReq();
            req.tokenId = authInfo.cloudAuthReq.tokenId;
            req.mac = getMacAndMuidRsp.Mac ?? "";
            if (authInfo.m_tokenInfo.result.type.Contains("nb") || authInfo.m_tokenInfo.result.type.Contains("gprs"))
            {
                req.accessKey = configInfoRsp.Authkey;
            }
            else
            {
                req.accessKey = configInfoRsp.Auzkey;
            }
            req.wifiHotspotName = configInfoRsp.ApSsid ?? "SmartLife";
            req.wifiPassword = configInfoRsp.Appwd ?? "";
            req.sftVersion = authInfo.cloudAuthReq.sftVersion;
            req.sn = authInfo.cloudAuthReq.sn;
            req.nodeCode = authInfo.cloudAuthReq.nodeCode;
            req.chipId = chipId;
            if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower().Contains("esp"))
            {
                req.muid = getMacAndMuidRsp.Muid ?? "";
            }
            else
            {
                req.muid = "";
            }
            if (rsp.NeedWriteMac < 3 && authInfo.m_tokenInfo.result.type.Contains("wifi"))
            {
                req.uuid = authInfo.m_tokenInfo.result.productionId + configInfoRsp.Mac;
            }
            else
            {
                req.uuid = configInfoRsp.Uuid;
            }

            // Failures report the same AuthValidatenFail code as the first check, so the message
            // text is what tells the two apart.
            var ret = CalrebexCloudIf.AuthCheckNew(req, "1.0");
            if (ret == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else
            {
                if (ret.success)
                {
                    // As with the first check, successAmount is set only from a successful reply
                    // and otherwise stays 0.
                    successAmount = ret.result.successAmount;
                    return true;
                }
                else
                {
                    string info = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + ret.errorMsg;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, info, false);
                }
            }
        }

        /// <summary>
        /// 授权TokenId云端校验
        /// </summary>
        /// <returns></returns>
        public bool TokenCloudCheck(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp, AuthInfoModel authInfo,out int successAmount, out AuthResultModel retMsg)
        {
            retMsg = null;
            successAmount = 0;
            TokenAuthValidateReq req = new TokenAuthValidateReq();
            req.tokenId = authInfo.cloudAuthReq.tokenId;
            // Unlike the other two cloud checks, Auzkey is always sent here, whatever the module
            // type.
            req.accessKey = configInfoRsp.Auzkey;
            req.sftVersion = authInfo.cloudAuthReq.sftVersion;
            req.sn = authInfo.cloudAuthReq.sn;
            // The MAC, and the muid below, are copied without a null default, while the hotspot
            // name defaults to an empty string rather than "SmartLife".
            req.mac = getMacAndMuidRsp.Mac;
            req.wifiHotspotName = configInfoRsp.ApSsid ?? "";
            req.wifiPassword = configInfoRsp.Appwd ?? "";
            // muid is set only for chips whose model contains "esp" in any case; for other chips
            // it is left unassigned.
            if (authInfo.m_tokenInfo.result.moduleModelChip.ToLower().Contains("esp"))
            {
                req.muid = getMacAndMuidRsp.Muid;
            }
            else req.uuid = configInfoRsp.Uuid;
            // The final uuid follows the same rule as the chip-id checks: productionId plus the
            // config MAC for "wifi" types with NeedWriteMac below 3, and the config uuid
            // otherwise.
            if (rsp.NeedWriteMac < 3 && authInfo.m_tokenInfo.result.type.Contains("wifi"))
            {
                req.uuid = authInfo.m_tokenInfo.result.productionId + configInfoRsp.Mac;
            }
            else
            {
                req.uuid = configInfoRsp.Uuid;
            }

            var ret = CalrebexCloudIf.TokenAuthValidate(req, "1.0");
            if (ret == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else
            {
                if (ret.success)
                {
                    // successAmount is set only from a successful reply; a null reply or a failed
                    // reply leaves it at 0.
                    successAmount = ret.result.successAmount;
                    return true;
                }
                else
                {
                    string info = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.AuthValidatenFail) + ":" + ret.errorMsg;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, info, false);
                }
            }
        }




    }
}
