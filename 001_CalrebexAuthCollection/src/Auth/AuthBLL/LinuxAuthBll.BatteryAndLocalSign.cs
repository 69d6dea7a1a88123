/*
 * Reads and writes two firmware configuration values, the battery curve information and the local
 * authorization sign hash, over the Linux communication server. Each method builds a dynamic
 * request with an operation type and a key, sends it as command 82, and turns the reply into a
 * bool plus an AuthResultModel. Failures are split into three cases: the send itself fails
 * (reported as a timeout), the reply is null, or the reply's Ret flag is false. ReadBatteryInfo is
 * meant to run after WriteBatteryInfo, because it checks the stored value against the string that
 * was written.
 */
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class LinuxAuthBll
    {
        /// <summary>
        /// 写入电池信息, batteryInfo：base64编码
        /// </summary>
        public bool WriteBatteryInfo(string batteryInfo, out AuthResultModel retMsg)
        {
            // retMsg stays null on success; only the failure paths fill it through ReturnMessage.
            retMsg = null;
            dynamic reqData = new System.Dynamic.ExpandoObject();
            reqData.type = SendOperationType.WRITE_ONCE;
            reqData.key = "batteryCurveInformation";
            reqData.value = batteryInfo;
            reqData.encode = "utf8";
            // The batteryInfo string is passed through unchanged, with encode set to "utf8"; the
            // other three arguments are forwarded as given.
            if (linuxComServer.SendData(82, reqData, out BaseRsp rsp, 1, 10, 300))
            {
                // A successful send can still yield no response object, so null is checked before
                // Ret is read.
                if (rsp is null)
                {
                    return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.WriteBatteryInfoFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else
                {
                    if (!rsp.Ret)
                    {
                        return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.WriteBatteryInfoFail, out retMsg,
                            CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                    else
                        return true;
                }
            }
            else
            {
                // A false result from SendData is always reported as a firmware timeout, whatever
                // the underlying cause.
                return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.WriteBatteryInfoFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }


        /// <summary>
        /// 读取电池信息
        /// </summary>
        public bool ReadBatteryInfo(string writedBatteryInfo, out AuthResultModel retMsg)
        {
            // Uses the same key as WriteBatteryInfo, so both methods address the same stored
            // value.
            retMsg = null;
            dynamic reqData = new System.Dynamic.ExpandoObject();
            reqData.type = SendOperationType.READ_ONCE;
            reqData.key = "batteryCurveInformation";
            GeneralConfigReadOnceRsp rsp = new GeneralConfigReadOnceRsp();

            if (linuxComServer.SendData(82, reqData, out rsp, 1, 10, 300))
            {
                if (rsp is null)
                {
                    return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.ReadBatteryInfoFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else
                {
                    if (!rsp.Ret)
                    {
                        return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.ReadBatteryInfoFail, out retMsg,
                            CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }

                    // Exact, case-sensitive string comparison: for example, a value written as
                    // "QUJD" and read back as "QUJD\n" fails here and is reported as
                    // ReadBatteryCheckFail under the ReadBatteryInfoFail code.
                    if (writedBatteryInfo != rsp.value)
                    {
                        return Helper.FunctionHelper.ReturnMessage(
                            AuthMsgCode.ReadBatteryInfoFail,
                            out retMsg,
                            CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadBatteryCheckFail));
                    }


                    else
                        return true;
                }

            }
            else
            {
                return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.ReadBatteryInfoFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }





        /// <summary>
        /// Reads the localAuthSignHash value and returns it through hash; the operation type is the
        /// literal "read_once" rather than the enum member.
        /// </summary>
        public bool ReadLocalSignHash(out string hash, out AuthResultModel retMsg)
        {
            retMsg = null;
            // hash is set to empty first, so callers get "" on every failure path.
            hash = "";
            dynamic reqData = new System.Dynamic.ExpandoObject();
            reqData.type = "read_once";
            reqData.key = "localAuthSignHash";
            GeneralConfigReadOnceRsp rsp = new GeneralConfigReadOnceRsp();

            if (linuxComServer.SendData(82, reqData, out rsp, 1, 10, 300))
            {
                if (rsp is null)
                {
                    return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignHashFail, out retMsg,
                        CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
                else
                {
                    if (!rsp.Ret)
                    {
                        return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignHashFail, out retMsg,
                            CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                    else
                    {
                        // The hash is taken from the reply's value exactly as stored, with no
                        // decoding or validation.
                        hash = rsp.value;
                        return true;
                    }
                }

            }
            else
            {
                // As in the other methods, a failed send is mapped to the timeout description.
                return Helper.FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignHashFail, out retMsg,
                    CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut));
            }
        }
    }
}
