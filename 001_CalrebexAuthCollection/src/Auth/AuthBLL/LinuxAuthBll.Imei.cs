/*
 * Reads a device IMEI over the Linux com link by sending command code 0x2F with no request body,
 * and copies the reply's Imei into the caller's string only when the device reports success. Every
 * other outcome is reported through FunctionHelper.ReturnMessage as ReadImeiFail.
 */
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.Module.ProtocolServer.LinuxCom;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class LinuxAuthBll
    {
        /// <summary>
        /// On success retMsg stays null and imei is overwritten; on failure imei keeps the value
        /// the caller passed in.
        /// </summary>
        public bool ReadImei(ref string imei, out AuthResultModel retMsg)
        {
            retMsg = null;
            const byte READ_IMEI_CODE = 0x2F;
            ReadIMEIRsp retData;

            // A false send result or an empty reply means no usable reply, reported as
            // FirmwareRetNull; a reply with Ret false is reported as FirmwareRetFail instead.
            if (linuxComServer.SendData<BaseReq, ReadIMEIRsp>(READ_IMEI_CODE, null, out retData, 1, 6, 1000) && retData != null)
            {
                if (retData.Ret)
                {
                    imei = retData.Imei;
                    return true;
                }
                else
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadImeiFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            else
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadImeiFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }
    }
}
