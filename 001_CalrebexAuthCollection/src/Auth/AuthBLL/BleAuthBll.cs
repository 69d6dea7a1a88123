/*
 * Drives a device through its authorization steps, using the BleComServer held in bleComServer for
 * device commands and a cloud call for registration. Most device methods empty the connection
 * buffer, send one command, check the reply's Ret flag and, where needed, compare returned values
 * with what was expected. Every failure goes through FunctionHelper.ReturnMessage, which fills
 * retMsg with an AuthMsgCode and a message text, and that call's result becomes the method's
 * result; on success retMsg stays null. Payloads larger than one packet (parameter files and
 * HomeKit data) are split into 240-byte packets between start and end subcontract commands, each
 * packet carrying a two-byte index.
 */
using System;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using System.Threading;
using Calrebex.Module.ProtocolServer.BleCom;
using Calrebex.AuthCollection.Code;
using System.Security.Cryptography;
using System.Collections.Generic;
using ElleLin;
using System.Text;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// 授权业务
    /// </summary>
    public partial class BleAuthBll
    {
        /// <summary>
        /// Every device method dereferences this and its ConnectEntity without a null check, so it
        /// must hold a server (the constructor sets it) before any such call.
        /// </summary>
        public BleComServer bleComServer { get; set; }

        public AuthResultModel m_retMsg = null;
        public readonly int MAX_PARTITION_PACKAGE_SIZE = 180;

        /// <summary>
        /// Only stores the command server that all later device calls go through; nothing is sent
        /// here.
        /// </summary>
        public BleAuthBll(BleComServer _BleComServer)
        {
            this.bleComServer = _BleComServer;
        }

        /// <summary>
        /// 切换到测试模式
        /// </summary>
        /// <param name="SendRetryTimes">发送重试次数</param>
        /// <param name="ReceiveRetryTimes">接收重试次数</param>
        /// <param name="ReceiveRetryInterval">接收重试间隔</param>
        /// <returns></returns>
        public bool SwitchTestMode(ref EnterTestModeRsp rsp, int sendRetryTimes, int receiveRetryTimes, int receiveRetryInterval, out AuthResultModel retMsg)
        {
            // An exception from the buffer clear or the command is caught and reported under the
            // same EnterTestModeFail code with the AB31001 text, so a thrown error can be told
            // apart from simply running out of attempts (AB30001).
            try
            {
                retMsg = null;
                bleComServer.ConnectEntity.ClearBuffer();

                // The outer loop is the send retry: each pass asks the server for a single send
                // (the 1), forwards the caller's receive retry count and interval, then waits 10
                // ms. With sendRetryTimes of 3 there are at most three sends; zero or a negative
                // count skips the loop and fails at once. rsp holds what the last attempt left in
                // it.
                for (int i = 0; i < sendRetryTimes; i++)
                {
                    if (bleComServer.SwitchTestMode(out rsp, 1, receiveRetryTimes, receiveRetryInterval)) return true;
                    System.Threading.Thread.Sleep(10);
                }
                // Reached only when every call returned false; the reply's Ret flag is never
                // inspected here, a true return from the server call is enough for success.
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CalrebexCloudHelp.GetErrorMsg("AB30001"));
            }
            catch (Exception ex)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.EnterTestModeFail, out retMsg, CalrebexCloudHelp.GetErrorMsg("AB31001"));
            }
        }

        /// <summary>
        /// 获取固件指纹
        /// </summary>
        /// <param name="rsp">命令响应指令</param>
        /// <returns></returns>
        public bool FirmwareFingerprint(ElleLin.GetTokenInfoRspParas tokenInfo, ref GetMasterFirmwareFingerRsp rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Up to three reads 50 ms apart, but only a call that returns false is retried: once a
            // reply arrives every branch below returns, so a reply with Ret false ends the method
            // without another try.
            for (int i = 0; i < 3; i++)
            {
                if (bleComServer.GetMasterFirmwareFinger(out rsp, 1, 2, 1500))
                {
                    if (rsp.Ret)
                    {
                        // Checks run in order: name present, version present, version equal to the
                        // token's; the firmware name only has to be non-empty and is never
                        // compared with anything.
                        if (string.IsNullOrEmpty(rsp.MasterFirmwareName))
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirewareNameNull));
                        }
                        else if (string.IsNullOrEmpty(rsp.MasterFirmwareVer))
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirewareVerNull));
                        }
                        else if (rsp.MasterFirmwareVer != tokenInfo?.result?.firmwareVersion)
                        {
                            // tokenInfo or its result may be null; the null-conditional chain then
                            // yields null, which cannot equal the non-empty version already
                            // checked, so a missing token always ends here, with an empty value
                            // after Token: and the read version, e.g. 1.0.3, after FirmwareRead:.
                            string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.FirmwareNameMismatch) + "\n" + "Token:" + tokenInfo?.result?.firmwareVersion + "\n" + "FirmwareRead:" + rsp?.MasterFirmwareVer;
                            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, msg);
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }

                }
                System.Threading.Thread.Sleep(50);
            }
            // Reached only after all three calls returned false.
            return FunctionHelper.ReturnMessage(AuthMsgCode.FingerprintFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// HID开发模式 写入
        /// </summary>
        /// <returns></returns>
        public bool WriteHid(GetEquipmentIdReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            bleComServer.ConnectEntity.ClearBuffer();
            // A single attempt with no outer loop: a false return maps to FirmwareRetNull and a
            // reply with Ret false maps to FirmwareRetFail, the same split the other
            // single-command methods use.
            if (bleComServer.SetDeviceID(req, out BaseRsp rsp, 1, 150, 20))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHidFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// 写住区码
        /// </summary>
        /// <returns></returns>
        public bool SetCountryCode(string countryCode, out AuthResultModel retMsg)
        {
            retMsg = null;

            // A null or empty code is rejected before anything is sent, so the device is not
            // touched.
            if (string.IsNullOrEmpty(countryCode))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteCountryCodeFail_CodeNull));
            }

            SetCountryCodeReq countryCodeReq = new SetCountryCodeReq()
            {
                Country = countryCode
            };
            bleComServer.ConnectEntity.ClearBuffer();

            // One call, no retry loop; the outcome depends only on whether a reply came and on its
            // Ret flag.
            if (bleComServer.SetCountry(countryCodeReq, out BaseRsp rsp, 1, 50, 60))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }

        /// <summary>
        /// 读住区码
        /// </summary>
        /// <returns></returns>
        public bool GetCountryCode(string countryCode, out AuthResultModel retMsg)
        {
            retMsg = null;
            bleComServer.ConnectEntity.ClearBuffer();

            // The device's code is compared with countryCode by == string equality, which is exact
            // and case-sensitive; the argument is the expected value, and a null argument matches
            // only a null Country in the reply.
            if (bleComServer.GetCountry(out GetCountryCodeRsp rsp, 1, 50, 60))
            {
                if (rsp.Ret)
                {
                    if (rsp.Country == countryCode)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CountryCodeMismatch));
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }

        /// <summary>
        /// 模组重启
        /// </summary>
        /// <returns></returns>
        public bool Reset(out int Code)
        {
            // Code stays -1 on success and becomes CommonMsgCode.ResetFail only when the call
            // returns false; the reply's Ret flag is never read, so any reply counts as a
            // successful restart.
            Code = -1;
            bleComServer.ConnectEntity.ClearBuffer();
            if (bleComServer.ModuleReset(out BaseRsp rsp, 1, 3, 300))
            {
                return true;
            }
            else
            {
                Code = CommonMsgCode.ResetFail;
                return false;
            }
        }

        /// <summary>
        /// 传输参数文件
        /// </summary>
        /// <returns></returns>
        public bool ParametricFileTransfer(string FirmwareConfigPath, out AuthResultModel retMsg)
        {
            retMsg = null;
            //传输大小
            int bufferSize = 240;
            // This buffer is handed by ref to ReadFileToByteArray, and all later size arithmetic
            // uses fileBytes.Length after that call, so the packet count follows whatever array
            // the helper leaves here; a -1 result is reported as OEMFileDownloadFail.
            byte[] fileBytes = new byte[200000];
            int ret = FunctionHelper.ReadFileToByteArray(FirmwareConfigPath, ref fileBytes);
            if (ret == -1)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.OEMFileDownloadFail));
            }
            // Ceiling division by 240: 500 bytes gives 500 / 240 = 2 with remainder 20, so
            // packageNum becomes 3 and the last packet carries 500 - 2 * 240 = 20 bytes; 480 bytes
            // gives exactly 2 with no extra packet.
            int packageNum = Convert.ToInt32(fileBytes.Length / bufferSize);
            packageNum = (fileBytes.Length % bufferSize) == 0 ? packageNum : (packageNum + 1);
            //发送【被分包的信息模块分包传输启动告知通知】
            if (packageNum == 1)
            {
                // With exactly one packet the bytes go out as they are: no start or end
                // subcontract command and no two-byte index header, so this loop runs once with
                // all of fileBytes (at most 240 bytes).
                for (int i = 1; i <= packageNum; i++)
                {
                    int sendByteArrayLength = (i == packageNum ? (fileBytes.Length - (i - 1) * bufferSize) : bufferSize);
                    byte[] sendByteArray = new byte[sendByteArrayLength];
                    Array.Copy(fileBytes, (i - 1) * bufferSize, sendByteArray, 0, (i == packageNum ? (fileBytes.Length - (i - 1) * bufferSize) : bufferSize));
                    // The buffer is emptied before each packet so the reply read afterwards comes
                    // from this send.
                    bleComServer.ConnectEntity.ClearBuffer();
                    if (bleComServer.ParametricFileTransfer(sendByteArray, out BaseRsp parametricFileTransferRsp, 1, 500, 20))
                    {
                        // A reply with Ret true just moves on; only a false Ret or a false return
                        // from the call aborts.
                        if (parametricFileTransferRsp.Ret)
                        {
                        }
                        else
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                        }
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                    }
                }
            }
            else
            {
                // Two or more packets, or none when the length is 0, take the framed path: a start
                // command with cmd "9", the packet count and the CRC32 of the whole fileBytes
                // array, which is exactly the data the packets carry.
                StartSubcontractReq req = new StartSubcontractReq()
                {
                    cmd = "9",
                    PackageNum = packageNum,
                    Crc32 = FileToCRC32.GetCRC32(fileBytes)
                };
                // If the start command fails, no data packet is sent.
                if (bleComServer.StartSubcontract(req, out BaseRsp rsp, 1, 50, 50))
                {
                    if (!rsp.Ret)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackStartCmdFail_RetFalse));
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackStartCmdFail_RetNull));
                }

                //循环发送每块数据
                for (int i = 1; i <= packageNum; i++)
                {
                    int sendByteArrayLength = (i == packageNum ? (fileBytes.Length - (i - 1) * bufferSize) : bufferSize);
                    // Each packet has two extra leading bytes holding its zero-based index, high
                    // byte first: packet i = 300 has index 299, and 299 / 256 = 1, 299 % 256 = 43
                    // give the header [1, 43]. The (byte) casts keep only the low 8 bits, so
                    // indexes stay distinct only up to 65536 packets.
                    byte[] sendByteArray = new byte[sendByteArrayLength + 2];
                    // The data goes after the two-byte header, hence destination offset 2.
                    Array.Copy(fileBytes, (i - 1) * bufferSize, sendByteArray, 2, (i == packageNum ? (fileBytes.Length - (i - 1) * bufferSize) : bufferSize));
                    //高位 和 低位字节位置互换
                    sendByteArray[0] = (byte)((i - 1) / (256));
                    sendByteArray[1] = (byte)((i - 1) % (256));
                    bleComServer.ConnectEntity.ClearBuffer();
                    //发送单个包
                    if (bleComServer.ParametricFileTransfer(sendByteArray, out BaseRsp rspSubPackage, 1, 500, 20))
                    {
                        // No retry per packet here, unlike DataWrite: the first failed reply or
                        // failed call aborts the whole transfer with FirmwareRetFail, and no end
                        // command is sent to the device.
                        if (rspSubPackage.Ret)
                        {
                        }
                        else
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                        }
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }

                //发送【被分包的信息模块分包传输完成告知通知】
                if (bleComServer.EndSubcontract(out BaseRsp rspEnd, 1, 50, 50))
                {
                    // The end command is sent once, after the last packet, and its reply's Ret
                    // flag decides the result.
                    if (!rspEnd.Ret)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackEndCmdFail_RetFalse));
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackEndCmdFail_RetNull));
                }
            }
            // Reached after the single-packet send or after the end command succeeded.
            return true;
        }

        /// <summary>
        /// Homekit写入认证信息
        /// </summary>
        /// <returns></returns>
        public bool DataWrite(string cmd, string datamodel, out AuthResultModel retMsg)
        {
            retMsg = null;
            //传输大小
            int bufferSize = 240;
            // The payload is the UTF-8 bytes of datamodel, so the 240-byte split counts bytes, not
            // characters, and a non-ASCII character takes two to four bytes. A null datamodel
            // makes GetBytes throw; an empty one gives packageNum 0, so only the start and end
            // commands are sent.
            byte[] fileBytes = System.Text.Encoding.UTF8.GetBytes(datamodel);
            // Same ceiling division as the parameter file: 241 bytes gives two packets, of 240
            // bytes and 1 byte.
            int packageNum = Convert.ToInt32(fileBytes.Length / bufferSize);
            packageNum = (fileBytes.Length % bufferSize) == 0 ? packageNum : (packageNum + 1);
            //发送【被分包的信息模块分包传输启动告知通知】
            StartSubcontractReq req = new StartSubcontractReq()
            {
                cmd = cmd,
                PackageNum = packageNum,
                Crc32 = FileToCRC32.GetCRC32(fileBytes)
            };
            // There is no single-packet shortcut here: even one packet is framed by start and end
            // commands, cmd comes from the caller instead of the fixed "9", and the buffer is not
            // cleared before any command.
            if (bleComServer.StartSubcontract(req, out BaseRsp rsp, 1, 50, 50))
            {
                if (!rsp.Ret)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackStartCmdFail_RetFalse));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail,out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackStartCmdFail_RetNull));
            }

            //循环发送每块数据
            for (int i = 1; i <= packageNum; i++)
            {
                int sendByteArrayLength = (i == packageNum ? (fileBytes.Length - (i - 1) * bufferSize) : bufferSize);
                // Same two-byte, high-byte-first index header as in ParametricFileTransfer, with
                // the data from offset 2.
                byte[] sendByteArray = new byte[sendByteArrayLength + 2];
                Array.Copy(fileBytes, (i - 1) * bufferSize, sendByteArray, 2, (i == packageNum ? (fileBytes.Length - (i - 1) * bufferSize) : bufferSize));
                //高位 和 低位字节位置互换
                sendByteArray[0] = (byte)((i - 1) / (256));
                sendByteArray[1] = (byte)((i - 1) % (256));
                //发送单个包
                for (int j = 0; j < 3; j++)
                {
                    // Each packet gets up to three tries: a reply with Ret true breaks out to the
                    // next packet, and only the third failure (j == 2) returns, with
                    // FirmwareRetFail for a false Ret and FirmwareRetNull for a false return. A
                    // resent packet carries the same index bytes, since sendByteArray is built
                    // once per packet.
                    if (bleComServer.SendHomekitDatas(sendByteArray, out BaseRsp rspSubPackage, 1, 100, 20))
                    {
                        if (rspSubPackage.Ret)
                        {
                            break;
                        }
                        else
                        {
                            if (j == 2)
                            {
                                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                            }
                        }
                    }
                    else
                    {
                        if (j == 2)
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail,out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                        }
                    }
                }
            }

            //发送【被分包的信息模块分包传输完成告知通知】
            for (int i = 0; i < 3; i++)
            {
                // The end command also gets three tries: the first reply with Ret true returns
                // true, and the third failure returns the end-command error for its kind of
                // failure.
                if (bleComServer.EndSubcontract(out BaseRsp rspEnd, 1, 50, 50))
                {
                    if (!rspEnd.Ret)
                    {
                        if (i == 2)
                        {
                            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackEndCmdFail_RetFalse));
                        }

                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    if (i == 2)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.PackEndCmdFail_RetNull));
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 读取homekit 认证信息
        /// </summary>
        /// <param name="model">认证数据信息</param>
        /// <returns></returns>
        public bool ReadHomekit(SendHomeKitDataModel model, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The stored data is read back in one call and compared field by field with what was
            // sent, in the order Sn, AccessoryName, Manufacture, Atoken, Auuid, Model, SetupCode,
            // SetupId; only the first mismatch is reported, with both values in the message.
            if (bleComServer.ReadHomekitDatas(out ReadHomekitRsp rsp, 1, 200, 20))
            {
                if (rsp.Ret)
                {
                    // Equals is called on the sent value, so a null field in model throws a
                    // NullReferenceException instead of being reported as a mismatch, while a null
                    // field in rsp just counts as unequal.
                    if (!model.Sn.Equals(rsp.Sn))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SN) + ",Send->" + model.Sn + ",recv->" + rsp.Sn;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    else if (!model.AccessoryName.Equals(rsp.AccessoryName))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_AccessName) + ",Send->" + model.AccessoryName + ",recv->" + rsp.AccessoryName;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    else if (!model.Manufacture.Equals(rsp.Manufacture))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Manufacture) + ",Send->" + model.Manufacture + ",recv->" + rsp.Manufacture;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    else if (!model.Atoken.Equals(rsp.Atoken))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Atoken) + ",Send->" + model.Atoken + ",recv->" + rsp.Atoken;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    else if (!model.Auuid.Equals(rsp.Auuid))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Auuid) + ",Send->" + model.Auuid + ",recv->" + rsp.Auuid;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    else if (!model.Model.Equals(rsp.Model))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Model) + ",Send->" + model.Model + ",recv->" + rsp.Model;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    else if (!model.SetupCode.Equals(rsp.SetupCode))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SetupCode) + ",Send->" + model.SetupCode + ",recv->" + rsp.SetupCode;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    else if (!model.SetupId.Equals(rsp.SetupId))
                    {
                        string msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SetupId) + ",Send->" + model.SetupId + ",recv->" + rsp.SetupId;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail,out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail,out retMsg,CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }

        /// <summary>
        /// 注册授权
        /// </summary>
        /// <returns></returns>
        public bool Register(AuthInfoModel authInfo, ref CloudAuthRspModel rspParas, out AuthResultModel retMsg)
        {
            // authInfo.cloudAuthReq is read without a null check, so it must be set before the
            // call.
            CloudAuthReqModel model = authInfo.cloudAuthReq;
            retMsg = null;
            AuthReq requetParas = new AuthReq();
            requetParas.tokenId = model.tokenId;
            requetParas.sn = model.sn;
            requetParas.sftVersion = model.sftVersion;
            requetParas.mac = model.mac;
            requetParas.requestId = model.requestId;
            requetParas.stationCode = model.stationCode;
            requetParas.muid = model.muid;
            requetParas.chipId = model.chipId;

            if (!string.IsNullOrEmpty(model.stationCode))//端侧传工站码
            {
                requetParas.stationCode = model.stationCode;
            }

            // The cloud call is made with "2.0" as its second argument; a null result is treated
            // as no response and reported with the check-network message.
            var result = CalrebexCloudIf.Auth(requetParas, "2.0");
            if (result == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }

            // rspParas is filled only on success, and its fields are assigned directly, so the
            // caller must pass a non-null object. On failure the cloud's own errorMsg becomes the
            // message text.
            if (result.success)
            {
                rspParas.success = result.success;
                rspParas.t = result.t;
                rspParas.status = result.status;
                rspParas.errorCode = result.errorCode;
                rspParas.errorMsg = result.errorMsg;
                if (result.result != null)
                {

                    // The AuthResult and, below, the structMac list are new objects, so rspParas
                    // does not hold the cloud response's own result or list.
                    rspParas.result = new AuthResult();
                    rspParas.result.accessKey = result.result.accessKey;
                    rspParas.result.mac = result.result.mac;
                    rspParas.result.uuid = result.result.uuid;
                    rspParas.result.pskKey = result.result.pskKey;
                    rspParas.result.privateKey = result.result.privateKey;
                    rspParas.result.certificateContent = result.result.certificateContent;
                    rspParas.result.crc32CertificateContent = result.result.crc32CertificateContent;
                    rspParas.result.crc32PrivateKey = result.result.crc32PrivateKey;

                    // A null structMac leaves rspParas.result.structMac unassigned here; an empty
                    // one gives an empty list.
                    if (result.result.structMac != null)
                    {
                        rspParas.result.structMac = new List<MacAuthModel>();
                        foreach (var item in result.result.structMac)
                        {
                            MacAuthModel macAuthModel = new MacAuthModel();
                            macAuthModel.authMac = item.authMac;
                            macAuthModel.mac = item.mac;
                            macAuthModel.macPos = item.macPos;
                            rspParas.result.structMac.Add(macAuthModel);
                        }
                    }
                }

                //生产综测工具日志上报
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, rspParas.result.uuid);
                return true;
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, result.errorMsg);
            }
        }
    }
}
