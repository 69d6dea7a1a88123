/*
 * These BleAuthBll methods either exchange key/value requests with a device through bleComServer
 * or fetch BSS records from CalrebexCloudIf. The cloud methods build a request and assign the
 * response to the caller's ref argument. They report a null response as a network problem and a
 * response with success false through its errorMsg. The device methods send a dynamic object with
 * type and key fields as command 18, and they tell apart three outcomes: no reply, a reply with
 * Ret false, and a reply whose content does not match. WriteBSSInfo sends the two uuids from a
 * GetFFSInfoBySNRsp, and ReadBSS compares the device's copy against the same response.
 */
using System;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Code;
using ElleLin;
using Calrebex.Module.ProtocolServer.BleCom;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Model;
namespace Calrebex.AuthCollection.Auth.AuthBLL


{
    public partial class BleAuthBll
    {
        /// <summary>
        /// 指令已泄露读，标准二期
        /// </summary>
        /// <param name="crc32Value"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ReadFindMySecond(int crc32Value, out AuthResultModel retMsg)
        {
            // retMsg stays null on success; each failure path gets its value from ReturnMessage,
            // whose result (called with false) is returned.
            retMsg = null;
            //读取数据
            dynamic sendData = new System.Dynamic.ExpandoObject();
            // The reply is parsed into UniversalDataReadAndWriteRsp, which carries a Crc32 field
            // for comparison.
            sendData.type = 5;
            sendData.key = "findmyV2";
            UniversalDataReadAndWriteRsp rspType;
            // A false result from SendData is reported as FirmwareRetNull, while a reply with Ret
            // false is reported as FirmwareRetFail; the trailing arguments differ between methods
            // in this class.
            if (bleComServer.SendData(18, sendData, out rspType, 1, 60, 50))
            {
                if (rspType.Ret == true)
                {
                    //检测数据是否一致
                    if (rspType.Crc32 != crc32Value)
                    {
                        // The device data is checked only through its CRC32. For example, an
                        // expected value of 100 and a reply of 101 fail here, with the check-fail
                        // description under the ReadFindMySecondFail code.
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFindMySecondFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadFindMySecondCheckFail), false);
                    }
                    return true;
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFindMySecondFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadFindMySecondFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }
        /// <summary>
        /// 根据订单Code 和sn号 获取BSS信息
        /// </summary>
        /// <param name="order"></param>
        /// <param name="sn"></param>
        /// <returns></returns>
        public bool GetFFSInfo(string order, string sn, ref GetFFSInfoBySNRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            GetFFSInfoBySNReq req = new GetFFSInfoBySNReq();
            req.orderCode = order;
            req.sn = sn;
            // rsp is overwritten even when the call fails, so the caller's variable holds the null
            // or failed response afterward.
            rsp = CalrebexCloudIf.GetFFSInfo(req);
            if (rsp == null)
            {
                // A null response is read as a network problem rather than a server rejection.
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (!rsp.success)
            {
                // The server's own errorMsg becomes the failure description, unchanged.
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg, rsp.errorMsg, false);
            }
            return true;
        }
        /// <summary>
        /// 通过 Token
        /// </summary>
        /// <param name="tokenId"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetFFSInfo_Token(string tokenId, ref GetFFSTokenRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            BSSGetReq req = new BSSGetReq();
            req.tokenId = tokenId;
            // Same flow as GetFFSInfo, but keyed by a token and filled into GetFFSTokenRsp.
            rsp = CalrebexCloudIf.TokenBSSGet(req);
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (!rsp.success)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg, rsp.errorMsg, false);
            }
            return true;
        }
        /// <summary>
        /// Uuid 获取BSS
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="rsp"></param>
        /// <param name="retMsg"></param>
        public bool UuidGetFFSInfo_Token(string uuid, ref GetFFSTokenRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            FFSGetReq req = new FFSGetReq();
            req.uuid = uuid;
            // Keyed by uuid through TokenFFSGet; failures share the GetBssFail code with the other
            // two lookups.
            rsp = CalrebexCloudIf.TokenFFSGet(req);
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet), false);
            }
            if (!rsp.success)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetBssFail, out retMsg, rsp.errorMsg, false);
            }
            return true;
        }
        /// <summary>
        /// 写入BSS
        /// </summary>
        /// <param name="fFSInfoRsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteBSSInfo(GetFFSInfoBySNRsp fFSInfoRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The buffer is cleared before sending here and in ReadBSS, but not in
            // ReadFindMySecond.
            bleComServer.ConnectEntity.ClearBuffer();
            dynamic sendData = new System.Dynamic.ExpandoObject();
            sendData.type = 0;

            sendData.key = "bssParas";

            BssParasMode mode = new BssParasMode();
            // fFSInfoRsp.result must be non-null; only these two uuids are sent to the device.
            mode.bssUuid = fFSInfoRsp.result.bssUuid;
            mode.amazonUuid = fFSInfoRsp.result.amazonUuid;
            // The uuids travel as a JSON string in the value field, with encode set to utf8.
            sendData.value = JsonConvert.SerializeObject(mode);


            sendData.encode = "utf8";
            BaseRsp rspType;

            // Only Ret is inspected on the BaseRsp reply; no content is read back here.
            if (bleComServer.SendData(18, sendData, out rspType, 1, 5, 300))
            {
                if (rspType.Ret == true)
                {
                    return true;
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteBssFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteBssFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }
        /// <summary>
        /// 读取BSS
        /// </summary>
        /// <param name="fFSInfoRsp"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ReadBSS(GetFFSInfoBySNRsp fFSInfoRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            bleComServer.ConnectEntity.ClearBuffer();
            dynamic sendData = new System.Dynamic.ExpandoObject();
            sendData.type = 4;

            sendData.key = "bssParas";

            UniversalDataReadAndWriteRsp rspType;


            // Uses different trailing arguments than the write call above.
            if (bleComServer.SendData(18, sendData, out rspType, 1, 200, 20))
            {
                if (rspType.Ret == true)
                {
                    if (rspType.Key == "bssParas")
                    {

                        // Value is parsed back into the same BssParasMode shape that WriteBSSInfo
                        // serialized.
                        BssParasMode mode = JsonConvert.DeserializeObject<BssParasMode>(rspType.Value);
                        // amazonUuid is checked first, so when both uuids differ only amazonUuid
                        // is named in the message. string.Equals compares ordinally and
                        // case-sensitively, and two nulls count as equal.
                        if (!string.Equals(mode.amazonUuid, fFSInfoRsp.result.amazonUuid))
                        {

                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadBssFail, out retMsg, "amazonUuid" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail), false);
                        }

                        if (!string.Equals(mode.bssUuid, fFSInfoRsp.result.bssUuid))
                        {

                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadBssFail, out retMsg, "bssUuid" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.CheckFail), false);
                        }

                    }
                    // Reached when Ret is true and no uuid comparison failed.
                    return true;
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadBssFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadBssFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
        }
    }
}
