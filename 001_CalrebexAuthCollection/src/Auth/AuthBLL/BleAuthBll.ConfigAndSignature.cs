/*
 * Handles the cloud and device steps of BLE module authorization: registering a token with the
 * cloud, writing the returned credentials into module flash, reading them back, and fetching a
 * signature hash and its cloud signature. Every method leaves retMsg null and returns true on
 * success; on failure it returns whatever FunctionHelper.ReturnMessage yields after filling retMsg
 * with an AuthMsgCode and a description. TokenRegister fills the CloudAuthRspModel that the first
 * SetConfig overload takes, and GetConfig passes MACs through the same GetReverseMac helper that
 * SetConfig uses when writing. Device calls go through the shared bleComServer and cloud calls
 * through CalrebexCloudIf with version "1.0".
 */
using System;
using System.Collections.Generic;
using ElleLin;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.AuthCollection.Code;
using Calrebex.Module;
using Calrebex.AuthCollection.Helper;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class BleAuthBll
    {
        /// <summary>
        /// 商品接口注册
        /// </summary>
        /// <param name="CloudAuthRspParas">输出参数：商品返回的结果数据集</param>
        /// <param name="retMsg"></param>  
        /// <param name="sftVersion">输入参数：SFT版本</param>         
        /// <param name="mac">输入参数：模块MAC地址</param>
        /// <param name="authInfo">输入参数：授权信息模型</param> 
        public bool TokenRegister(ref CloudAuthRspModel CloudAuthRspParas, out AuthResultModel retMsg,
            string sftVersion, AuthInfoModel authInfo, string sn = "", string mac = "BC234C")
        {
            // authInfo must carry a token result; a null m_tokenInfo or result throws here, before
            // any request is sent.
            string tokenId = authInfo.m_tokenInfo.result.id;
            retMsg = null;
            // muid and chipId are always sent empty; sn falls back to an empty string and mac to a
            // fixed default when the caller omits them.
            TokenAuthReq TokenAuthreq = new TokenAuthReq
            {
                tokenId = tokenId,
                mac = mac,
                sftVersion = sftVersion,
                sn = sn,
                muid = "",
                chipId = "",
            };
            TokenAuthRsp TokenAuthrsp = CalrebexCloudIf.TokenAuth(TokenAuthreq, "1.0");
            // A null reply is treated as a network problem rather than a cloud rejection, so the
            // user is told to check the network.
            if (TokenAuthrsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            else if (TokenAuthrsp.success)
            {
                // The caller's model must be non-null because its result is replaced, not merged;
                // any earlier result on it is lost.
                CloudAuthRspParas.result = new AuthResult();
                CloudAuthRspParas.result.accessKey = TokenAuthrsp.result.accessKey;
                CloudAuthRspParas.result.mac = TokenAuthrsp.result.mac;
                CloudAuthRspParas.result.uuid = TokenAuthrsp.result.uuid;
                CloudAuthRspParas.result.pskKey = TokenAuthrsp.result.pskKey;
                CloudAuthRspParas.result.privateKey = TokenAuthrsp.result.privateKey;
                CloudAuthRspParas.result.certificateContent = TokenAuthrsp.result.certificateContent;
                CloudAuthRspParas.result.crc32CertificateContent = TokenAuthrsp.result.crc32CertificateContent;
                CloudAuthRspParas.result.crc32PrivateKey = TokenAuthrsp.result.crc32PrivateKey;
                // The MAC list is built only when the cloud sends one; otherwise structMac keeps
                // the default of a new AuthResult.
                if (TokenAuthrsp.result.structMac != null)
                {
                    CloudAuthRspParas.result.structMac = new List<MacAuthModel>();
                    foreach (StructMacMode structMode in TokenAuthrsp.result.structMac)
                    {
                        MacAuthModel model = new MacAuthModel();
                        model.authMac = structMode.authMac;
                        model.mac = structMode.mac;
                        model.macPos = structMode.macPos;
                        CloudAuthRspParas.result.structMac.Add(model);
                    }
                }
                // The caller's model is touched only on this path, so after a failure its success
                // flag and result are unchanged from before the call.
                CloudAuthRspParas.success = TokenAuthrsp.success;
                // The test log is reported with the registered uuid before success is returned.
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, TokenAuthrsp.result.uuid);
                return true;
            }
            else
            {
                // The cloud's own errorMsg is passed through as the description.
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, TokenAuthrsp.errorMsg);
            }
        }


        /// <summary>
        /// 模块写入数据到FLASH
        /// </summary>
        /// <param name="rspParas">输入参数：注册接口返回的结果数据集</param>
        /// <param name="retMsg"></param>
        /// <param name="endModeRsp">输入参数：写入之前必须退出测试模块</param>
        /// <returns></returns>
        public bool SetConfig(GetTokenInfoRspParas tokenInfo, CloudAuthRspModel rspParas, 
            EnterTestModeRsp endModeRsp, out AuthResultModel retMsg,string publicMac="")
        {
            retMsg = null;
            // An ExpandoObject lets pid and bt_mac be added only when their conditions hold, so
            // the config sent to the module omits them otherwise.
            dynamic authConfig = new System.Dynamic.ExpandoObject();
            authConfig.auzkey = rspParas.result.accessKey;
            authConfig.uuid = rspParas.result.uuid;
            // GetConfig applies the same GetReverseMac helper to the MAC it reads back.
            authConfig.mac = FunctionHelper.GetReverseMac(rspParas.result.mac);
            // Convert.ToBoolean turns a null test value into false.
            authConfig.prod_test = Convert.ToBoolean(tokenInfo.result.test);

            if (endModeRsp.IsWritePid)
            {
                authConfig.pid = tokenInfo.result.productId;
            }

            // bt_mac is written only when the module asks for it and a public MAC is supplied. If
            // the module asks but publicMac is empty, the config goes without it, and a firmware
            // rejection then gets the dual-MAC message below.
            if (endModeRsp.NeedWriteBtMac && !string.IsNullOrEmpty(publicMac))
            {
                authConfig.bt_mac = FunctionHelper.GetReverseMac(publicMac);
            }

            // Clearing the buffer first stops stale bytes from an earlier exchange from being read
            // as this reply.
            bleComServer.ConnectEntity.ClearBuffer();
            // A false return means no usable reply (FirmwareRetNull); true with Ret false means
            // the firmware answered but rejected the config.
            if(bleComServer.SetConfigInfo(authConfig, out BaseRsp pRsp, 1, 60, 50))
            {
                if (pRsp.Ret)
                {
                    return true;
                }
                else
                {
                    string msg = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail);
                    if (endModeRsp.NeedWriteBtMac)
                    {
                        // When a second MAC was required, the rejection is reported with a fixed
                        // message telling the operator that the firmware needs both MACs and to
                        // produce in work-order mode.
                        msg = "固件返回错误，固件需写双MAC，请使用工单模式生产";
                    }
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg,msg);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }

        /// <summary>
        /// 模块写入数据到FLASH
        /// </summary>
        /// <param name="rspParas">输入参数：注册接口返回的结果数据集</param>
        /// <param name="retMsg"></param>
        /// <param name="endModeRsp">输入参数：写入之前必须退出测试模块</param>
        /// <returns></returns>
        public bool SetConfig(GetTokenInfoRspParas tokenInfo,TokenAuthRsp rspParas,EnterTestModeRsp endModeRsp, out AuthResultModel retMsg)
        {
            // Same flow as the overload above, but it takes the raw TokenAuthRsp, never writes
            // bt_mac, and always reports a rejection with the generic firmware message.
            retMsg = null;
            dynamic authConfig = new System.Dynamic.ExpandoObject();
            authConfig.auzkey = rspParas.result.accessKey;
            authConfig.uuid = rspParas.result.uuid;
            authConfig.mac = FunctionHelper.GetReverseMac(rspParas.result.mac);
            authConfig.prod_test = Convert.ToBoolean(tokenInfo.result.test);        
            if(endModeRsp.IsWritePid)
            {
                authConfig.pid = tokenInfo.result.productId;
            }
            bleComServer.ConnectEntity.ClearBuffer();
            if (bleComServer.SetConfigInfo(authConfig, out BaseRsp pRsp, 1, 60, 50))
            {
                if (pRsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }


        /// <summary>
        /// 模块读取FLASH中的数据
        /// </summary>
        /// <param name="rsp">输出参数：固件返回的FLASH中保存的数据</param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetConfig(ref GetConfigInfoRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The out argument overwrites whatever object the caller passed in rsp.
            if (bleComServer.GetConfigInfo(out rsp, 1, 30, 100))
            {
                if (rsp.Ret)
                {                    
                   
                    // Mac is converted with the same helper SetConfig used; Bt_mac is converted
                    // only when present, so an empty or missing value is returned as read.
                    rsp.Mac = FunctionHelper.GetReverseMac(rsp.Mac);
                    if (!string.IsNullOrEmpty(rsp.Bt_mac))
                    {
                        rsp.Bt_mac = FunctionHelper.GetReverseMac(rsp.Bt_mac);
                    }
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }


        /// <summary>
        /// Reads the module's stored signature hash through the generic data channel, asking for
        /// item "read_signhash" as a string. The value stays in rsp as GetGeneralData delivered it,
        /// and both a missing reply and a firmware rejection map to ReadSignaturehashFail.
        /// </summary>
        public bool GetSignatureHash(ref GeneralDataRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            GeneralDataReq req = new GeneralDataReq
            {
                TestItem="read_signhash",
                Type="string"
            };            
            if (bleComServer.GetGeneralData(req,out rsp, 1, 30, 100))
            {
                if(rsp.Ret)
                    return true;
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadSignaturehashFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadSignaturehashFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }
        /// <summary>
        /// 获取模块签名信息
        /// </summary>
        /// <param name="rsp">输入参数：固件返回的flash中保存的数据</param>
        /// <param name="rspParas">输出参数：获取到的签名信息</param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetHashSignatureInfo(GetBleMeshSignReqParas rsp, out GetBleMeshSignRspParas rspParas, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The rsp argument is the request sent to the cloud; the reply comes back in rspParas.
            rspParas = CalrebexCloudIf.GetGetBleMeshSign(rsp, "1.0");
            // A reply missing its result, sign or publicKey gets the network message before
            // success is checked, so a failed reply with no result never shows its errorMsg.
            if (rspParas == null || rspParas.result == null || rspParas.result.sign == null || rspParas.result.publicKey == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetHashSignatureInfoFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            else if (rspParas.success)
            {
                return true;
            }
            else
            {
                // Reached only for a complete reply with success false; the cloud's errorMsg
                // becomes the description.
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetHashSignatureInfoFail, out retMsg, rspParas.errorMsg);
            }
        }

    }
}
