/*
 * Reads and checks values in the wifi firmware through WifiComServer, and fetches cloud data
 * through CalrebexCloudIf. The response filled by GetInductiveInfo is the input that SetInductive
 * writes to the firmware under "SPInfo" and that GetInductive later reads back and compares
 * against. Every failure path hands an AuthMsgCode and a text to FunctionHelper.ReturnMessage and
 * returns its result. Paths that return a bare true leave retMsg null, so callers should read
 * retMsg only after a false result or after the write methods.
 */
using System;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Newtonsoft.Json;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// 生产道具wifi固件相关逻辑层
    /// </summary>
    public partial class WifiAuthBll
    {
        /// <summary>
        /// 获取并检查wifi固件中文件系统信息的crc
        /// </summary>
        /// <param name="checkCrc"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool CheckCRCFFSInfo(int checkCrc, out AuthResultModel retMsg)
        {
            //初始化
            retMsg = null;

            // The serial buffer is emptied before sending, so the reply read next starts from a
            // clean buffer.
            WifiComServer.ConnectEntity.ClearBuffer();//清空串口缓存

            // The enum member's name, taken through ToString, is what gets sent as the key, so
            // renaming that member changes the key the firmware receives.
            dynamic sendObj = new System.Dynamic.ExpandoObject();
            sendObj.type = 5;
            sendObj.key = GeneralWriteOrReadEnum.WssOBleConfig.ToString();

            UniversalDataReadAndWriteRsp rsp;
            // rsp is read only when SendData returns true; a false result is reported below as
            // FirmwareRetNull.
            if (WifiComServer.SendData(28, sendObj, out rsp, 1, 60, 50))
            {
                if (rsp.Ret)
                {
                    // A plain integer comparison: for example, a firmware Crc32 of 1234 against a
                    // checkCrc of 1235 fails with the Cref description.
                    if (rsp.Crc32 != checkCrc)
                    {
                        return
                            FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg,
                                CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FfsCrcCheckFail_Cref), false);
                    }
                    else
                    {
                        // retMsg is still null here.
                        return true;
                    }
                }
                else
                {
                    // The firmware answered but reported failure. The top code matches the other
                    // failures, so only the message text tells the causes apart.
                    return
                        FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg,
                            CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return
                    FunctionHelper.ReturnMessage(AuthMsgCode.FfsCrcCheckFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
        }

        /// <summary>
        /// 获取感性认知信息
        /// </summary>
        /// <param name="ordercode"></param>
        /// <param name="sn"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetInductiveInfo(string ordercode, string sn, ref GetNonInductiveInfoRsp rsp, out AuthResultModel retMsg)
        {
            //初始化
            retMsg = null;

            //服务器请求感性认知信息
            GetNonInductiveInfoReq req = new GetNonInductiveInfoReq { orderCode = ordercode, sn = sn };
            // rsp is a ref parameter and is overwritten with the cloud result on every call,
            // including failures; "1.0" is passed as the second argument.
            rsp = CalrebexCloudIf.GetNonInductiveInfo(req, "1.0");

            // No response object is treated as a network problem.
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetInductiveFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else
            {
                if (rsp.success)
                {
                    return true;
                }
                else
                {
                    // The server's errorMsg is passed through unchanged as the message.
                    return FunctionHelper.ReturnMessage(AuthMsgCode.GetInductiveFail, out retMsg, rsp.errorMsg, false);
                }
            }
        }

        /// <summary>
        /// 设置感性认知信息
        /// </summary>
        /// <param name="inductiveinfo"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetInductive(GetNonInductiveInfoRsp inductiveinfo, out AuthResultModel retMsg)
        {
            //初始化
            retMsg = null;

            //需要写入的数据
            Inductiveinfo info = new Inductiveinfo
            {
                CXEI = inductiveinfo.result.identificationValue,
                CXCC = inductiveinfo.result.channelCode,
                SN = inductiveinfo.result.sn,
                custModel = inductiveinfo.result.customerProductModel,
            };

            //创建设置参数的对象
            SetCurrencyConfigInfoReq req = new SetCurrencyConfigInfoReq
            {
                Type = 0,
                Key = "SPInfo",
                Value = JsonConvert.SerializeObject(info)
            };

            // inductiveinfo.result is dereferenced above without a check, so this needs a response
            // whose result is filled, as GetInductiveInfo returns on success.
            SetCurrencyConfigInfoRsp rsp;
            if (WifiComServer.SetCurrencyConfigInfo(req, out rsp, 1, 10, 100))
            {
                if (rsp.Ret)
                {
                    // This joins the code name with the four written fields: CXEI "E1", CXCC "C2",
                    // SN "S3" and model "M4" give "WriteInductiveOK:E1-C2-S3-M4".
                    string message = string.Format("{0}:{1}-{2}-{3}-{4}",
                        AuthMsgCode.WriteInductiveOK, info.CXEI, info.CXCC, info.SN, info.custModel);

                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteInductiveOK, out retMsg, message, true);
                }
                else
                {
                    // The firmware error code and error text are joined by a newline.
                    string message = rsp.ErrCode + "\n" + rsp.ErrMsg;
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteInductiveFail, out retMsg, message, false);
                }
            }

            // Reached only when SetCurrencyConfigInfo returns false.
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteInductiveFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        /// <summary>
        /// 读取感性认知信息
        /// </summary>
        /// <param name="inductiveinfo"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetInductive(GetNonInductiveInfoRsp inductiveinfo, out AuthResultModel retMsg)
        {
            //初始化
            retMsg = null;

            // This reads the same "SPInfo" key that SetInductive writes, but with Type 4 where the
            // write uses Type 0.
            GetCurrencyConfigInfoReq req = new GetCurrencyConfigInfoReq
            {
                Type = 4,
                Key = "SPInfo"
            };
            GetCurrencyConfigInfoRsp rsp = null;
            if (WifiComServer.GetCurrencyConfigInfo(req, out rsp, 1, 20, 200))
            {
                if (rsp.Ret)
                {
                    // A null or empty stored value is reported separately from a mismatch.
                    if (!string.IsNullOrEmpty(rsp.Value))
                    {
                        // The stored value is parsed as the JSON that SetInductive produced from
                        // an Inductiveinfo.
                        Inductiveinfo info = JsonConvert.DeserializeObject<Inductiveinfo>(rsp.Value);
                        // All four fields must match the cloud data exactly. String == is ordinal
                        // and case-sensitive, so an SN of "a1" does not match "A1".
                        if (inductiveinfo.result.channelCode == info.CXCC &&
                            inductiveinfo.result.identificationValue == info.CXEI &&
                            inductiveinfo.result.sn == info.SN &&
                            inductiveinfo.result.customerProductModel == info.custModel)
                        {
                            return true;
                        }
                        else
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadInductiveFail, out retMsg,
            CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_Mismatch), false);
                        }
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadInductiveFail, out retMsg,
            CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadInductiveFail_ValueNull), false);
                    }
                }
                else
                {
                    // This is the FirmwareRetFail description followed by the error code, a space,
                    // a newline and the error text.
                    string message = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail) +
                                     rsp.ErrCode + " \n" + rsp.ErrMsg;

                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadInductiveFail, out retMsg, message, false);
                }
            }

            // Reached only when GetCurrencyConfigInfo returns false.
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadInductiveFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }

        /// <summary>
        /// Writes the given string to the firmware unchanged under the key "telecomInfo", with no
        /// JSON wrapping. Success and failure are both reported through retMsg.
        /// </summary>
        public bool SetTelecomRes(string telecomInfo, out AuthResultModel retMsg)
        {
            //初始化
            retMsg = null;

            SetCurrencyConfigInfoReq req = new SetCurrencyConfigInfoReq
            {
                Type = 0,
                Key = "telecomInfo",
                Value = telecomInfo
            };

            SetCurrencyConfigInfoRsp rsp;
            if (WifiComServer.SetCurrencyConfigInfo(req, out rsp, 1, 20, 200))
            {
                if (rsp.Ret)
                {
                    // For example, a telecomInfo of "T9" gives the message "WriteTelecomOK:T9".
                    string message = string.Format("{0}:{1}", AuthMsgCode.WriteTelecomOK, telecomInfo);

                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteTelecomOK, out retMsg, message, true);
                }
                else
                {
                    // Unlike the SetInductive failure message, this one is prefixed with the
                    // FirmwareRetFail description.
                    string message = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail) +
                                     rsp.ErrCode + "\n" + rsp.ErrMsg;

                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteTelecomFail, out retMsg, message, false);
                }
            }

            // Reached only when SetCurrencyConfigInfo returns false, so rsp is never read on this
            // path.
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteTelecomFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }
    }
}
