/*
 * Reads a Find My data record from the BLE-connected device and checks its CRC32 against an
 * expected value, and reports Find My token use to the cloud service in two request forms. Each
 * method returns true on success. On failure it returns the result of
 * FunctionHelper.ReturnMessage, passing a ReadFindMyFail or CloudCheckFindMyFail code, a
 * description and false. Because retMsg is set to null first and the success paths return true
 * directly, retMsg stays null whenever a method succeeds.
 */
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Module.ProtocolServer.BleCom;
using System.Management;
using Newtonsoft.Json.Linq;
using Calrebex.Module.ProtocolServer;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// Ble授权
    /// </summary>
    public partial class BleAuthBll
    {
        #region 方法
        #region findmy数据
        /// <summary>
        /// 读取并校验findmy
        /// </summary>
        /// <param name="retMsg">返回信息</param>
        /// <returns></returns>
        public bool ReadFindMy(int Crc32Value, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The record to read is named by a type and key pair, sent to SendData as a dynamic
            // object.
            dynamic dataId = new System.Dynamic.ExpandoObject();
            dataId.type = 5;
            dataId.key = "appleFMN";

            UniversalDataReadAndWriteRsp rsp;
            // A false return from SendData is reported as FirmwareRetNull. A true return with
            // rsp.Ret false means the device replied but reported failure, which gives
            // FirmwareRetFail.
            if (bleComServer.SendData(18, dataId, out rsp, 1, 60, 50))
            {
                if (rsp.Ret)
                {
                    // Only the CRC32 is compared, not the record content. For example, an expected
                    // 0x1A2B against a returned 0x1A2C yields CrcCheckFail.
                    if (rsp.Crc32 != Crc32Value)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CrcCheckFail), false);
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }

        }

        /// <summary>
        /// 检查findmy
        /// </summary>
        /// <param name="retMsg">返回信息</param>
        /// <returns></returns>
        public bool CheckFindMy(string sn, string auuid, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The version "1.0" report identifies the device by serial number sn together with
            // auuid.
            ElleLin.FindmyAtokenUsedReqParas reqParas = new ElleLin.FindmyAtokenUsedReqParas
            {
                sn = sn,
                auuid = auuid
            };

            ElleLin.FindmyAtokenUsedRspParas response = ElleLin.CalrebexCloudIf.ReportFindmyAtokenUsed(reqParas, "1.0");
            // A null response is treated as a network problem, while a response without success
            // passes the server's errorMsg through as the description.
            if (response == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CloudCheckFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else if (response.success)
            {
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CloudCheckFindMyFail, out retMsg, response.errorMsg, false);
            }
        }

        /// <summary>
        /// 检查findmy
        /// </summary>
        /// <param name="retMsg">返回信息</param>
        /// <returns></returns>
        public bool CheckFindMyToken(string uuid, string auuid, out AuthResultModel retMsg)
        {
            retMsg = null;
            ElleLin.FindmyAtokenUsedReqParas reqParas = new ElleLin.FindmyAtokenUsedReqParas
            {
                uuid = uuid,
                auuid = auuid
            };
            // This is the same report as CheckFindMy, but in version "2.0", keyed by uuid instead
            // of sn. Failure handling matches CheckFindMy.
            ElleLin.FindmyAtokenUsedRspParas response = ElleLin.CalrebexCloudIf.ReportFindmyAtokenUsed(reqParas, "2.0");
            if (response == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CloudCheckFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            else if (response.success)
            {
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.CloudCheckFindMyFail, out retMsg, response.errorMsg, false);
            }
        }
        #endregion
        #endregion
    }
}
