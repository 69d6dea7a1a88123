/*
 * Runs one Bluetooth device authorization over a serial port as a chain of steps, and each step
 * returns false at once if it fails. Auth checks the input and the cloud request, then starts a
 * passthrough server on the port. A BleAuthPassthroughBll built on that server gets MAC data,
 * registers with the work-order cloud, writes the returned credentials to the device and validates
 * them. The finally block stops the server, clears log encryption and writes the port log on every
 * exit.
 */
using Calrebex.Model;
using Calrebex.Module;
using System;
using System.Collections.Generic;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Auth.AuthBLL;
using ElleLin;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Server;
using Calrebex.AuthCollection.Helper;

namespace Calrebex.AuthCollection.Auth.SerialPort
{
    public class BluetoothAuth_Product : SerialPortAuthBase
    {
        public List<string> blueInstruction = new List<string>()
        {
            "short_link",
            "firmware_config",
            "country_code"
        };

        public bool isOrderAuth { get; set; }

        /// <summary>
        /// Kept as a property so the finally block can stop whichever server this call built.
        /// </summary>
        public Calrebex.AuthCollection.Server.BluetoothPassthroughComServer m_server { get; set; }

        /// <summary>
        /// Returns true only if every step passes; successAmount stays 0 unless the final
        /// validation runs.
        /// </summary>
        public override bool Auth(string port, int baudRate, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount)
        {
            successAmount = 0;
            retMsg = null;
            var code = CommonMsgCode.AuthStart;
            try
            {
                if (!InputCheck(port, authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg, false);
                }

                // The cloud check runs before the port is opened, so a rejected request never
                // reaches the device.
                if (!CloudAuthCheck(authInfo, out code))
                {
                    return ReturnMessage(code, out retMsg, false);
                }

                //建立连接
                CommunicationServerBuilder builder = SerialPortConnect(port, baudRate);

                m_server = builder.Build<BluetoothPassthroughComServer>();
                m_server.Start();
                // Each server log event is both reported as progress and appended to logData for
                // the final log write.
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };

                var bleBll = new Calrebex.AuthCollection.Auth.AuthBLL.BleAuthPassthroughBll(m_server);

                #region 获取蓝牙+WiFi Mac
                string macData = string.Empty;
                // MAC data is looked up by token ID and serial number, and the multi-firmware flag
                // and MixMacs list are passed along.
                if (!bleBll.GetMacFromPMS(authInfo.cloudAuthReq.tokenId, authInfo.cloudAuthReq.sn, ref macData, out retMsg, authInfo.isMultiFirmwareFlag, authInfo.multiFirmwareRsp.MixMacs))
                    return false;
                SendAuthProgress(AuthMsgCode.ReadMacOK, 20);



                #endregion



                #region 工单服务云注册

                ElleLin.AuthRsp cloudRegisterRsp;
                if (!bleBll.WorkOrderCloudAuth(authInfo, macData, out cloudRegisterRsp, out retMsg))
                    return false;

                SendAuthProgress(AuthMsgCode.RegisterOK, 50);


                #endregion

                #region 写入授权码及mac 蓝牙写入验证授权码
                // Log encryption covers only the credential write; if it fails, the early return
                // skips the reset below and the finally block clears it instead.
                logEncrypt = true;
                string accessKey = cloudRegisterRsp.result.accessKey;
                string uuid = cloudRegisterRsp.result.uuid;
                string mac = cloudRegisterRsp.result.mac;
                if (!bleBll.WriteAndCheckConfig(accessKey, uuid, mac, out retMsg))
                {
                    return false;
                }
                SendAuthProgress(AuthMsgCode.WriteAuzKeyOK, 60);
                logEncrypt = false;

                #endregion

                #region 工单服务验证凭据
                ElleLin.AuthValidateRsp authValidateRsp;
                if (!bleBll.WorkOrderCloudAuthValidate(authInfo, uuid, mac, accessKey, out authValidateRsp, out retMsg))
                    return false;

                // The returned count comes from the validation response, not from any local tally.
                successAmount = authValidateRsp.result.successAmount;
                #endregion

                SendAuthProgress(CommonMsgCode.AuthOK, 100);

                code = CommonMsgCode.AuthOK;
                return true;
            }
            catch (Exception e)
            {
                // An exception becomes a failed result with code -1 and the exception text, so
                // callers get false instead of a throw.
                return ReturnMessage(-1, out retMsg, false, "授权异常：" + e.Message);
            }
            finally
            {
                //输出授权提示信息
                if (retMsg != null)
                {
                    if (retMsg.Code != CommonMsgCode.AuthOK)
                    {
                        SendMessageProgress(CodeDescription.GetCurrentCodeDesc(retMsg.Code), retMsg.MessageDetail);
                    }

                }

                m_server?.Stop();

                logEncrypt = false;



                // The log is written after success as well as after failure.
                Calrebex.AuthCollection.Helper.AuthLogHelper.Write(logData);
            }
        }
    }
}
