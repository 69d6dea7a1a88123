/*
 * Adds two NB steps to the Wi-Fi authorization logic: an RF check sent to the device through
 * WifiComServer, and a production-info lookup sent to the cloud through CalrebexCloudIf. The
 * methods share no state; each leaves retMsg null on success and fills it through
 * FunctionHelper.ReturnMessage on failure.
 */
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.WiFiCom;
using ElleLin;
using Calrebex.AuthCollection.Enums;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public class NbBll : WifiAuthBll
    {
        public NbBll(WiFiComServer _WifiComServer)
            : base(_WifiComServer)
        { }

        public bool GetCheckRF_NB(out AuthResultModel retMsg)
        {
            retMsg = null;
            // The buffer is emptied first so the RF reply is read from a fresh buffer.
            WifiComServer.ConnectEntity.ClearBuffer();
            BaseRsp RFStatus;
            if (WifiComServer.NB_GetCheckRf(out RFStatus, 1, 50, 60))
            {
                if (RFStatus.Ret)
                {
                    return true;
                }
                else
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadRFFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            else return FunctionHelper.ReturnMessage(AuthMsgCode.ReadRFFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));

        }

        public bool GetProductionInfo_NB(string keytype, string value, out ProductionInfoDetailRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            rsp = CalrebexCloudIf.GetProductionInfoDetail(new ProductionInfoDetailReq() { type = keytype, value = value });
            // A null response, or a success flag that is false or null, counts as failure; rsp
            // still reaches the caller either way.
            if (rsp?.success == true)
                return true;
            else
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetProductionInfoDetailFail, out retMsg, "");

        }
    }
}
