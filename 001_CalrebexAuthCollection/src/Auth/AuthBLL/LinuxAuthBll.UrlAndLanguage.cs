/*
 * Checks and writes device settings through linuxComServer. The read checks send a READ_ONCE
 * request for a key on command 82 and compare the returned value with the caller's expected
 * string, so they confirm a value rather than return it. WriteDefaultLanguage sends a WRITE_ONCE
 * request with the value and "utf8" encoding under the same "languageType" key that
 * ReadDefaultLanguage reads, so a write can be confirmed by reading with the same string.
 * ReadConfigInfo uses Cmd.ReadConfigInfo instead and passes the response out after checking that
 * UUID and AuthKey are filled.
 */
using System;
using Calrebex.Module.ProtocolServer.LinuxCom;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class LinuxAuthBll
    {
        /// <summary>
        /// 读取URL和OEM,IE用户代理
        /// </summary>
        public Boolean ReadUrlAndConfigInfo(String urlAndConfig, out AuthResultModel retMsg)
        {
            // retMsg stays null on the success path; every failure path sets it through
            // FunctionHelper.ReturnMessage and returns that call's result.
            retMsg = null;
            dynamic data = new System.Dynamic.ExpandoObject();
            // The request is an ExpandoObject, so the fields sent are only those assigned here:
            // type and key, with no value for a read.
            data.type = SendOperationType.READ_ONCE;
            data.key = "urlAndConfig";
            // This instance is replaced by the out argument of SendData, so it does not serve as a
            // fallback response.
            GeneralConfigReadOnceRsp rsp = new GeneralConfigReadOnceRsp();
            // A false return from SendData is reported as FirmwareRetTimeOut, which is kept
            // separate from a null response and from a firmware reply with Ret false.
            if (this.linuxComServer.SendData(82, data, out rsp, 1, 50, 60))
            {
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadUrlAndConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else if (rsp.Ret == false)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadUrlAndConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
                else
                {
                    // The check uses string inequality, which is ordinal and case-sensitive. For
                    // example, "A" against "a" fails with CheckFail, and a null expected value
                    // passes only when rsp.value is also null.
                    if (urlAndConfig != rsp.value)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadUrlAndConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail));
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadUrlAndConfigFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }

        ///<summary> 写入默认语言</summary>
        public Boolean WriteDefaultLanguage(String languageConfig, out AuthResultModel retMsg)
        {
            retMsg = null;
            dynamic data = new System.Dynamic.ExpandoObject();
            data.type = SendOperationType.WRITE_ONCE;
            data.key = "languageType";
            data.value = languageConfig;
            // The encoding is sent along with the value on writes only; neither read request sets
            // it.
            data.encode = "utf8";
            // BaseRsp is enough here because the write only checks Ret and reads no value back.
            BaseRsp rsp = null;
            if (this.linuxComServer.SendData(82, data, out rsp, 1, 50, 60))
            {
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteDefaultLanguageFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else if (rsp.Ret == false)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteDefaultLanguageFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteDefaultLanguageFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }
        ///<summary> 读取默认语言</summary>
        public Boolean ReadDefaultLanguage(String languageConfig, out AuthResultModel retMsg)
        {
            retMsg = null;
            dynamic data = new System.Dynamic.ExpandoObject();
            data.type = SendOperationType.READ_ONCE;
            data.key = "languageType";

            GeneralConfigReadOnceRsp rsp = new GeneralConfigReadOnceRsp();
            if (this.linuxComServer.SendData(82, data, out rsp, 1, 50, 60))
            {
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadDefaultLanguageFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else if (rsp.Ret == false)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadDefaultLanguageFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
                else
                {
                    // The check works the same way as in ReadUrlAndConfigInfo: the language read
                    // from the device must match languageConfig exactly, or the call fails with
                    // CheckFail.
                    if (languageConfig != rsp.value)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadDefaultLanguageFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail));
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadDefaultLanguageFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }
        /// <summary>
        /// 读取配置信息
        /// </summary>
        public Boolean ReadConfigInfo(out ReadConfigInfoRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // An empty BaseReq is sent, and SendData uses the enum command with its own argument
            // values (1, 6, 1000), unlike the command 82 calls above.
            BaseReq req = new BaseReq(); 
            if (this.linuxComServer.SendData<BaseReq, ReadConfigInfoRsp>((byte)Cmd.ReadConfigInfo, req, out rsp, 1, 6, 1000))
            {
                // rsp is an out parameter, so on a failing check the caller still gets whatever
                // response arrived and should trust it only when the method returns true.
                if (rsp == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else if (string.IsNullOrEmpty(rsp.UUID))
                {
                    // This path passes a fixed literal message instead of a CodeDescription
                    // lookup, so the text does not go through GetCurrentCodeDesc.
                    String msg = "设备UUID不能为空";
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, msg);
                }
                else if (string.IsNullOrEmpty(rsp.AuthKey))
                {
                    String msg = "设备AuthKey不能为空";
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, msg);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }
    }
}
