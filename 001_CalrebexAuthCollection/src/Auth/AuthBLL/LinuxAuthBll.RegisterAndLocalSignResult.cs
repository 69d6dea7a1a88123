/*
 * Handles two authorization steps, each returning a bool plus an AuthResultModel: reading the
 * device's local signing result over the Linux communication link, and registering the device with
 * the cloud production-auth interface. Every failure path goes through
 * FunctionHelper.ReturnMessage with a specific code and description and returns false. Success
 * returns true and leaves retMsg null.
 */
namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    using Helper;
    using Module.ProtocolServer.LinuxCom;
    using Model;
    using Code;
    using LinuxAuthModel = Calrebex.AuthCollection.Model.LinuxAuthModel;
    public partial class LinuxAuthBll
    {
        public bool ReadLocalSignResult(out AuthResultModel retMsg)
        {
            retMsg = null;
            dynamic dataContract = new System.Dynamic.ExpandoObject();
            dataContract.type = "read_once";
            dataContract.key = "localAuthSignMessageResult";
            LinuxAuthModel.GeneralConfigReadOnceRsp readResult = new LinuxAuthModel.GeneralConfigReadOnceRsp();
            // A false SendData is reported as a firmware timeout. A request that was sent can
            // still fail through a null reply or a reply whose Ret is false.
            if (linuxComServer.SendData(82, dataContract, out readResult, 1, 10, 300))
            {
                if(readResult == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignResultFail,out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull),false);
                }
                else if(!readResult.Ret)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignResultFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetLocalSignResultFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut), false);
            }
            // Reached only when a reply arrived and its Ret is true. retMsg stays null here.
            return true;
        }
        public bool Register(AuthInfoModel authInfo, string mac, ref CloudAuthRspModel rspParas, out AuthResultModel retMsg)
        {
            var cloudReq = authInfo.cloudAuthReq;
            retMsg = null;
            dynamic tempParas = new System.Dynamic.ExpandoObject();
            // The request carries the cloudAuthReq fields plus the MAC passed in separately.
            tempParas.tokenId = cloudReq.tokenId;
            tempParas.sn = cloudReq.sn;
            tempParas.sftVersion = cloudReq.sftVersion;
            tempParas.mac = mac;
            tempParas.requestId = cloudReq.requestId;
            tempParas.stationCode = cloudReq.stationCode;
            tempParas.muid = cloudReq.muid;
            tempParas.chipId = cloudReq.chipId;
            // rspParas is replaced with whatever the cloud call returns, so the caller also sees
            // null when there is no response.
            rspParas = ElleLin.CalrebexCloudIf.CallRemoteInterfaceV1<object, CloudAuthRspModel>(tempParas, "s.pt.dev.production.auth", "2.0");
            if (rspParas == null)
            {
                // A null response is treated as a network problem, with an empty description.
                return FunctionHelper.ReturnMessage(CommonMsgCode.PleaseCheckNet, out retMsg, "", false);
            }
            else if (rspParas.success)
            {
                // The test log is reported with the uuid returned by the cloud before success is
                // returned.
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, rspParas.result.uuid);
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, rspParas.errorMsg, false);
            }
        }
    }
}
