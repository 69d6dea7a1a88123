/*
 * Runs a token-based Bluetooth authorization over a serial port as a chain of steps, and each step
 * returns false at once if it fails. No cloud eligibility check runs first: after the input check
 * it starts a passthrough server and hands it to a BleAuthPassthroughBll. That object reads the
 * PCBA MAC from the device, registers it for a token, writes the returned credentials and checks
 * them with the cloud. The finally block always stops the server, but it writes the port log only
 * when the run did not succeed.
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
    public class BluetoothTokenAuth_Product : SerialPortAuthBase
    {
        public List<string> blueInstruction = new List<string>()
        {
            "short_link",
            "firmware_config",
            "country_code"
        };


        public bool isOrderAuth { get; set; }

        public Calrebex.AuthCollection.Server.BluetoothPassthroughComServer m_server { get; set; }

        /// <summary>
        /// Returns true only after the token check passes; successAmount is then taken from the
        /// check's response.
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

                //建立连接
                CommunicationServerBuilder builder = SerialPortConnect(port, baudRate);

                m_server = builder.Build<BluetoothPassthroughComServer>();
                m_server.Start();
                m_server.ServerLogEvent += (sender, arg) =>
                {
                    SendLogProgress(arg);
                    GetPortLog(ref logData, port, arg);
                };

                var bleBll = new Calrebex.AuthCollection.Auth.AuthBLL.BleAuthPassthroughBll(m_server);

                #region 读取PCBA Mac
                string pcbaMac = string.Empty;
                // The MAC comes from the device itself, not from a cloud lookup, and is then sent
                // with the serial number for token registration.
                if (!bleBll.ReadPcbaMac(ref pcbaMac, out retMsg))
                    return false;
                SendAuthProgress(AuthMsgCode.ReadMacOK, 20);
                #endregion

                #region token凭证串
                ElleLin.TokenAuthRsp cloudRegisterRsp;
                if (!bleBll.TokenRegister(authInfo, pcbaMac, out retMsg, out cloudRegisterRsp, authInfo.cloudAuthReq.sn))
                    return false;
                SendAuthProgress(AuthMsgCode.RegisterOK, 50);


                #endregion

                #region 写入授权码及mac 蓝牙写入验证授权码
                // Encryption stays on only while the access key, UUID and MAC are written; a
                // failed write returns with it still on, and the failure branch below clears it.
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

                #region Token校验接口
                ElleLin.TokenAuthValidateRsp authValidateRsp;
                // The check sends back the same uuid, accessKey and mac that registration returned
                // and that were just written to the device.
                if (!bleBll.TokenCloudCheck(uuid, accessKey, mac,authInfo.cloudAuthReq, out authValidateRsp, out retMsg))
                    return false;

                successAmount = authValidateRsp.result.successAmount;
                #endregion

                SendAuthProgress(CommonMsgCode.AuthOK, 100);

                code = CommonMsgCode.AuthOK;
                return true;
            }
            catch (Exception e)
            {
                // Any exception becomes a failed result with code -1, and code is not AuthOK here,
                // so the log is still written.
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

                // Stopping in finally covers success, failure and exception exits alike.
                m_server?.Stop();

                // code becomes AuthOK only just before the successful return, so every failure or
                // exception path reaches this branch and a successful run skips the log write.
                if (code != CommonMsgCode.AuthOK)
                {
                    logEncrypt = false;

                    Calrebex.AuthCollection.Helper.AuthLogHelper.Write(logData);
                }
            }
        }
    }
}
