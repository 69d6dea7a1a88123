/*
 * Writes certificates, Matter resources and configuration data to a Linux device through
 * linuxComServer. Each method sends a request, checks that a reply came back with Ret set, and
 * turns any failure into a localized message. WriteCertificate alone splits large payloads into
 * three stages: a start request with the key and total length, data requests carrying slices with
 * their offsets, and a finish request carrying the caller's CRC. The stages must succeed in order,
 * and the first failed or empty reply stops the sequence and returns false.
 */
using Newtonsoft.Json;
using System;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.AuthCollection.Model.LinuxAuthModel;
using Calrebex.Module.ProtocolServer.LinuxCom;
using ElleLin;
using GeneralConfigPartitionDataReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionDataReq;
using GeneralConfigPartitionFinishReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionFinishReq;
using GeneralConfigPartitionStartReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionStartReq;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    public partial class LinuxAuthBll
    {
        /// <summary>
        /// 写入认证相关内容（证书，资源等）
        /// </summary>
        /// <param name="keyEnum"></param>
        /// <param name="certificate"></param>
        /// <param name="certificateCrc"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool WriteCertificate(SetCertificateTypeEnum keyEnum, string certificate, int certificateCrc, out string error)
        {
            // Success leaves error as an empty string; each failure path overwrites it before
            // returning false.
            error = string.Empty;
            BaseRsp ret = new BaseRsp();
            // Only the single-message branch below sends this payload; type 0 marks an insert.
            dynamic data = new
            {
                type = 0, //0代表插入证书
                key = keyEnum.ToString(),
                value = certificate,
            };

            // The threshold compares character count, so a certificate exactly
            // MAX_PARTITION_PACKAGE_SIZE long still goes as one message.
            if (certificate.Length > MAX_PARTITION_PACKAGE_SIZE)
            {
                // The start request tells the device the key and total character count before any
                // slice is sent.
                GeneralConfigPartitionStartReq partitionStartReq = new GeneralConfigPartitionStartReq();
                partitionStartReq.key = keyEnum.ToString();
                partitionStartReq.size = certificate.Length;
                // A failed send and a null reply are both reported as FirmwareRetNull; only a
                // reply with Ret false is reported as FirmwareRetFail.
                if (linuxComServer.SendData(82, partitionStartReq, out ret, 1, 5, 300) && ret != null)
                {
                    if (!ret.Ret)
                    {
                        error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.StartWriteDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail);
                        return false;
                    }
                }
                else
                {
                    error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.StartWriteDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull);
                    return false;
                }
                // i advances by curLength at the end of each pass. For example, length 2500 with a
                // maximum of 1000 sends offsets 0, 1000 and 2000 with lengths 1000, 1000 and 500,
                // and the loop ends at i = 2500.
                for (int i = 0; i < certificate.Length;)
                {
                    GeneralConfigPartitionDataReq partitionDataReq = new GeneralConfigPartitionDataReq();
                    int curLength = Math.Min(certificate.Length - i, MAX_PARTITION_PACKAGE_SIZE);
                    partitionDataReq.key = keyEnum.ToString();
                    partitionDataReq.value = certificate.Substring(i, curLength);
                    // offset is the character index where this slice starts in certificate, so the
                    // device can place each slice.
                    partitionDataReq.offset = i;
                    if (linuxComServer.SendData(82, partitionDataReq, out ret, 1, 5, 300) && ret != null)
                    {
                        if (!ret.Ret)
                        {
                            error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.TranslateDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail);
                            return false;
                        }
                    }
                    else
                    {
                        error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.TranslateDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull);
                        return false;
                    }
                    i += curLength;
                }
                // The finish request carries the CRC supplied by the caller; this method neither
                // computes it nor compares it with the sent text.
                GeneralConfigPartitionFinishReq partitionFinishReq = new GeneralConfigPartitionFinishReq();
                partitionFinishReq.key = keyEnum.ToString();
                partitionFinishReq.crc32 = certificate != null ? certificateCrc : 0;
                // This call differs from the start and data calls only by passing 10 instead of 5
                // as the fifth SendData argument.
                if (linuxComServer.SendData(82, partitionFinishReq, out ret, 1, 10, 300) && ret != null)
                {
                    if (!ret.Ret)
                    {
                        error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.EndingDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail);
                        return false;

                    }
                }
                else
                {
                    error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.EndingDataFail) + ":" + CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull);
                    return false;
                }
            }
            else
            {
                // The short path reads the reply as PublicKeyRsp and checks only Ret; its errors
                // carry no stage prefix, unlike the partitioned path.
                PublicKeyRsp retMsg = new PublicKeyRsp();
                if (linuxComServer.SendData(82, data, out retMsg, 1, 5, 300) && retMsg != null)
                {
                    if (!retMsg.Ret)
                    { 
                        error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail);
                        return false;
                    }
                }
                else
                {
                    error = CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 写入Matter资源
        /// </summary>
        /// <param name="keyEnum"></param>
        /// <param name="resource"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool WriteMatterResource(SetCertificateTypeEnum keyEnum, MatterResource resource, out AuthResultModel retMsg)
        {
            retMsg = null;
            PublicKeyRsp ret = new PublicKeyRsp();
            // Only the payload, spake parameter and cd fields are serialized into one JSON string,
            // which becomes the value of a single type-0 message whatever its length.
            var resourceData = new
            {
                payload = resource.matterPayload,
                spakeParam = resource.spakeParam,
                cd = resource.cd
            };
            dynamic data = new
            {
                type = 0, //0代表插入证书
                key = keyEnum.ToString(),
                value = JsonConvert.SerializeObject(resourceData)
            };
            if (linuxComServer.SendData(82, data, out ret, 1, 5, 300) && ret != null)
            {
                if (!ret.Ret)
                {
                    // ReturnMessage fills retMsg with the WriteMatterResFail code and the detail,
                    // then returns the false passed in; on success retMsg stays null.
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMatterResFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteMatterResFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
            }
            return true;
        }

        public bool WriteConfigInfo(WriteConfigInfoReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Sends req unchanged under the Cmd.WriteConfigInfo command instead of 82.
            if (linuxComServer.SendData((byte)Cmd.WriteConfigInfo, req, out BaseRsp ret, 1, 20, 1000))
            {
                // Three failures are reported separately: a failed send is reported as a timeout,
                // a missing reply as null, and Ret false as a firmware failure; retMsg stays null
                // on success.
                if (ret == null)
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull), false);
                }
                else
                {
                    if (!ret.Ret)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail), false);
                    }
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteAuthConfFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetTimeOut), false);
            }
            return true;
        }
    }
}
