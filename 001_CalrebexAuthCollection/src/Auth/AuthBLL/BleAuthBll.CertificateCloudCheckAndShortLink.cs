/*
 * Writes authentication material to a device over BLE and runs the related cloud requests for a
 * device. The certificate and private key go through three partition steps (start, data chunks,
 * finish) that share one key string and command 0x12, and the first failing step stops the
 * sequence. The hash signature and the short URL each go to the device in a single request. Every
 * cloud call follows the same pattern: a null reply is reported as a network problem, a reply with
 * success false passes the cloud's errorMsg through, and success leaves retMsg null. The cloud
 * reply is also handed back through the out or ref parameter.
 */
using System;
using System.Linq;
using Calrebex.AuthCollection.Code;
using Calrebex.Module.ProtocolServer.BleCom;
using ElleLin;
using AuthResultModel = Calrebex.AuthCollection.Model.AuthResultModel;
using CloudAuthReqModel = Calrebex.AuthCollection.Model.CloudAuthReqModel;
using FunctionHelper = Calrebex.AuthCollection.Helper.FunctionHelper;
using GeneralConfigPartitionDataReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionDataReq;
using GeneralConfigPartitionFinishReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionFinishReq;
using GeneralConfigPartitionStartReq = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigPartitionStartReq;
using GeneralConfigWriteOnceRsp = Calrebex.Module.ProtocolServer.WiFiCom.GeneralConfigWriteOnceRsp;
using Math = System.Math;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// BLE 相关逻辑处理
    /// </summary>
    public partial class BleAuthBll
    {
        /// <summary>
        /// 写入公钥哈希值
        /// </summary>
        /// <param name="req">待写入的公钥信息</param>
        /// <param name="retMsg">返回错误码&错误描述</param>
        /// <returns>写入成功返回true,反之false</returns>
        public bool WriteHashSignatureInfo(SetCertifiedSignReq req, out AuthResultModel retMsg)
        {
            // On success retMsg stays null. Each failure path fills retMsg through
            // FunctionHelper.ReturnMessage, and the method returns whatever that call returns.
            retMsg = null;
            var wifiRsp = new BaseRsp();
            // There are two levels of failure. A false result from SetCertifiedSign is described
            // as FirmwareRetNull, and a reply with Ret false is described as FirmwareRetFail. Both
            // use the WriteSignaturehashFail code, so only the description tells them apart.
            if (bleComServer.SetCertifiedSign(req, out wifiRsp, 1, 30, 100))
            {
                if (wifiRsp.Ret)
                {
                    return true;
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSignaturehashFail, out retMsg,CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSignaturehashFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// 写入deviceCertificate信息
        /// </summary>
        /// <param name="keyValue">待写入的信息</param>
        /// <param name="crc32">待写入的信息的crc校验值</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool WriteCertificate(string keyValue, int crc32, out AuthResultModel retMsg)
        {
            retMsg = null;

            // The steps run strictly as start, data, finish under the same key. Each failure
            // returns at once, so later steps never run. All three failures carry
            // WriteCertificateFail, and the description names the stage: start, transfer or end.
            if (!GeneralConfigWritePartitionStart("deviceCertificate", keyValue))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCertificateFail, out retMsg,CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteCerKeyStartFail));
            }
            if (!GeneralConfigWritePartitionData("deviceCertificate", keyValue))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCertificateFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteCerKeyTransferFail));
            }
            // crc32 is passed through to the finish request as given and is not computed here. The
            // caller must supply the checksum that matches keyValue.
            if (!GeneralConfigWritePartitionFinish("deviceCertificate", keyValue, crc32))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCertificateFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteCerKeyEndFail));
            }
            return true;
        }

        /// <summary>
        /// 写入自定义的私钥
        /// </summary>
        /// <param name="keyValue">待写入的信息</param>
        /// <param name="crc32">待写入的信息的crc校验值</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool WritePrivateKey(string keyValue, int crc32, out AuthResultModel retMsg)
        {
            retMsg = null;

            // This is the same sequence as WriteCertificate. Only the key string "privateKey" and
            // the outer code WritePrivateKeyFail differ.
            if (!GeneralConfigWritePartitionStart("privateKey", keyValue))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WritePrivateKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteCerKeyStartFail));
            }
            if (!GeneralConfigWritePartitionData("privateKey", keyValue))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WritePrivateKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteCerKeyTransferFail));
            }
            if (!GeneralConfigWritePartitionFinish("privateKey", keyValue, crc32))
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WritePrivateKeyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.WriteCerKeyEndFail));
            }
            return true;
        }

        /// <summary>
        /// 写入分片开始信息
        /// </summary>
        /// <param name="typeValue">写入的类型</param>
        /// <param name="dataValue">待写入的信息</param>
        /// <returns></returns>
        private bool GeneralConfigWritePartitionStart(string typeValue, string dataValue)
        {
            // The announced size is the string's character count, the same unit the data step uses
            // for offsets and chunk lengths. An empty value announces 0, and a null value throws
            // on Length.
            var reqStart = new GeneralConfigPartitionStartReq
            {
                key = typeValue,
                size = dataValue.Length
            };
            // The step fails if SendData returns false, if the reply is null, or if its ret is
            // false.
            bool flag = bleComServer.SendData(0x12, reqStart, out GeneralConfigWriteOnceRsp rspStart, 1, 5, 300);
            if (!flag)
            {
                return false;
            }
            if (rspStart == null || !rspStart.ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 写入分片数据
        /// </summary>
        /// <param name="typeValue">写入的类型</param>
        /// <param name="dataValue">待写入的信息</param>
        /// <returns></returns>
        private bool GeneralConfigWritePartitionData(string typeValue, string dataValue)
        {
            var rolesRsp = new GeneralConfigWriteOnceRsp();
            // offset counts characters already sent. An empty dataValue skips the loop and returns
            // true, so only the start and finish requests reach the device.
            int offset = 0;

            while (offset < dataValue.Length)
            {
                var reqRoles = new GeneralConfigPartitionDataReq();
                // The chunk length is the smaller of the remaining characters and
                // MAX_PARTITION_PACKAGE_SIZE. For example, a 250-character value with a limit of
                // 100 is sent as 100 characters at offset 0, 100 at offset 100, then 50 at offset
                // 200.
                int dataPacketSize = (dataValue.Length - offset < MAX_PARTITION_PACKAGE_SIZE) ? dataValue.Length - offset : MAX_PARTITION_PACKAGE_SIZE;

                reqRoles.key = typeValue;
                reqRoles.value = dataValue.Substring(offset, dataPacketSize);
                // Each chunk is tagged with the position where it starts in the whole value,
                // counted in characters.
                reqRoles.offset = offset;
                bool flagRoles = bleComServer.SendData(0x12, reqRoles, out rolesRsp, 1, 5, 300);
                // A null reply, ret false, or a false SendData result on any chunk ends the
                // transfer with false. Chunks sent before it are not undone, and no finish request
                // follows.
                if (rolesRsp == null || !rolesRsp.ret)
                {
                    return false;
                }
                if ((rolesRsp == null || !rolesRsp.ret) || flagRoles == false)
                {
                    return false;
                }

                // The loop ends exactly when offset reaches dataValue.Length, because the last
                // chunk is trimmed to the remainder.
                offset = offset + dataPacketSize;
            }
            return true;
        }

        /// <summary>
        /// 写入通用配置分片完成
        /// </summary>
        /// <param name="typeValue">写入的类型</param>
        /// <param name="dataValue">待写入的信息</param>
        /// <param name="crc32">写入数据的crc32</param>
        /// <returns></returns>
        private bool GeneralConfigWritePartitionFinish(string typeValue, string dataValue, int crc32)
        {
            var rspRolesEcd = new GeneralConfigWriteOnceRsp();
            // The finish request carries only the key and the checksum. No data is sent in this
            // step.
            var reqRolesEcd = new GeneralConfigPartitionFinishReq();
            reqRolesEcd.key = typeValue;
            reqRolesEcd.crc32 = crc32;
            bool flagRolesEcd = bleComServer.SendData(0x12, reqRolesEcd, out rspRolesEcd, 1, 5, 300);
            // Success needs a non-null reply with ret true, and SendData must also have returned
            // true.
            if (rspRolesEcd == null || !rspRolesEcd.ret)
            {
                return false;
            }
            if (!(rspRolesEcd.ret && flagRolesEcd))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 云端鉴权一 - 防重放保护
        /// </summary>
        /// <param name="configInfoRsp">已经获取的设备信息</param>
        /// <param name="authCheckReq">云端鉴权请求信息</param>
        /// <param name="rspParas">返回的数据</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool CloudCheck(GetConfigInfoRsp configInfoRsp, CloudAuthReqModel authCheckReq, out AuthValidateRsp rspParas, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The request mixes identity read from the device (Uuid, Auzkey sent as accessKey,
            // Mac) with caller-supplied values: token, software version, sn, requestId and
            // nodeCode.
            var reqParas = new AuthValidateReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = configInfoRsp.Uuid,
                accessKey = configInfoRsp.Auzkey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = configInfoRsp.Mac,
                requestId = authCheckReq.requestId,
                nodeCode = authCheckReq.nodeCode
            };
            // rspParas is assigned before any check, so the caller receives the cloud reply even
            // when success is false.
            rspParas = CalrebexCloudIf.AuthValidate(reqParas, "1.0");
            // A null reply is the only case mapped to the PleaseCheckNet description. A reply with
            // success false uses the cloud's own errorMsg.
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rspParas.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, rspParas.errorMsg);
        }

        /// <summary>
        /// 云端鉴权二 - 证书下载
        /// </summary>
        /// <param name="configInfoRsp">已经获取的设备信息</param>
        /// <param name="authCheckReq">云端鉴权请求信息</param>
        /// <param name="rspParas">返回的数据</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool CloudSecondCheck(GetConfigInfoRsp configInfoRsp, CloudAuthReqModel authCheckReq, out AuthValidateRsp rspParas, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Unlike CloudCheck, this request carries no requestId and goes to AuthCheckNew. It
            // returns the same AuthValidateRsp type and the same AuthValidatenFail code, so the
            // code alone does not show which of the two calls failed.
            var reqParas = new AuthCheckReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = configInfoRsp.Uuid,
                accessKey = configInfoRsp.Auzkey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = configInfoRsp.Mac,
                nodeCode = authCheckReq.nodeCode
            };
            rspParas = CalrebexCloudIf.AuthCheckNew(reqParas, "1.0");
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rspParas.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, rspParas.errorMsg);
        }

        /// <summary>
        /// 云端鉴权 - 防重放保护
        /// </summary>
        /// <param name="configInfoRsp">已经获取的设备信息</param>
        /// <param name="authCheckReq">云端鉴权请求信息</param>
        /// <param name="validateRsp">返回的数据</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool TokenCloudCheck(GetConfigInfoRsp configInfoRsp, CloudAuthReqModel authCheckReq, out TokenAuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The token variant sends neither requestId nor nodeCode, and its reply type is
            // TokenAuthValidateRsp rather than AuthValidateRsp.
            var reqParas = new TokenAuthValidateReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = configInfoRsp.Uuid,
                accessKey = configInfoRsp.Auzkey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = configInfoRsp.Mac,
            };
            validateRsp = CalrebexCloudIf.TokenAuthValidate(reqParas, "1.0");
            if (validateRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (validateRsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp.errorMsg);
        }

        /// <summary>
        /// 云端鉴权 - 证书下载
        /// </summary>
        /// <param name="configInfoRsp">已经获取的设备信息</param>
        /// <param name="authCheckReq">云端鉴权请求信息</param>
        /// <param name="validateRsp">返回的数据</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool TokenCloudSecondCheck(GetConfigInfoRsp configInfoRsp, CloudAuthReqModel authCheckReq, out AuthValidateRsp validateRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            // These are the same six fields as TokenCloudCheck. The reply type is AuthValidateRsp,
            // as in CloudSecondCheck, and the failure code is again AuthValidatenFail.
            var reqParas = new TokenAuthCheckReq
            {
                tokenId = authCheckReq.tokenId,
                uuid = configInfoRsp.Uuid,
                accessKey = configInfoRsp.Auzkey,
                sftVersion = authCheckReq.sftVersion,
                sn = authCheckReq.sn,
                mac = configInfoRsp.Mac,
            };
            validateRsp = CalrebexCloudIf.TokenAuthCheckNew(reqParas, "1.0");
            if (validateRsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (validateRsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.AuthValidatenFail, out retMsg, validateRsp.errorMsg);
        }

        /// <summary>
        /// The caller's request is sent unchanged, with no version argument unlike the other cloud
        /// calls. On success, rspParas.result holds the shortUrl that SetShortUrl writes to the
        /// device.
        /// </summary>
        public bool GetCloudShortLink(ShortLinkByUuidReq shortLinkReq, out ShortLinkByUuidRsp rspParas, out AuthResultModel retMsg)
        {
            retMsg = null;
            rspParas = CalrebexCloudIf.GetShortLinkByUuid(shortLinkReq);
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetShortLinkFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rspParas.success==false)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetShortLinkFail, out retMsg, rspParas.errorMsg);
            }

            return true;
        }
        public bool SetShortUrl(ShortLinkByUuidRsp shortLinkByUuidRsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            //清空BLE缓存
            bleComServer.ConnectEntity.ClearBuffer();
            // The payload is a dynamic ExpandoObject with type 0, key "shortUrl", the URL as
            // value, and encode "utf8". It is sent as one request without partition chunking.
            // shortLinkByUuidRsp.result must be non-null, or reading shortUrl throws.
            dynamic info = new System.Dynamic.ExpandoObject();
            info.type = 0;
            info.key = "shortUrl";
            info.value = shortLinkByUuidRsp.result.shortUrl;
            info.encode = "utf8";

            // This uses the same command code 0x12 as the partition steps, but passes 1, 60, 50
            // where those steps pass 1, 5, 300.
            bool flag = bleComServer.SendData(0x12, info, out BaseRsp wifiRsp, 1, 60, 50);
            // Failures map as in WriteHashSignatureInfo. A false SendData result is described as
            // FirmwareRetNull, and a reply with Ret false as FirmwareRetFail, both under
            // WriteShortLinkFail.
            if (flag==true)
            {
                if (wifiRsp.Ret)
                {
                    return true;
                }
                return Calrebex.AuthCollection.Helper.FunctionHelper.ReturnMessage(AuthMsgCode.WriteShortLinkFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            return Calrebex.AuthCollection.Helper.FunctionHelper.ReturnMessage(AuthMsgCode.WriteShortLinkFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }

        /// <summary>
        /// 云端获取公有MAC
        /// </summary>
        /// <param name="tokenId">token</param>
        /// <param name="Sn">sn</param>
        /// <param name="bt_mac">蓝牙MAC</param>
        /// <param name="private_mac">标签号</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool GetPublicMAC(string tokenId, string Sn,ref string bt_mac, ref string private_mac, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The lookup is by serial number, with printed left empty. offset 0 and limit 1 ask
            // for at most the first matching record.
            var reqParas = new QueryMacSNReqParas_2
            {
                tokenId = tokenId,
                keyType = "sn",
                key = Sn,
                printed = "",
                offset = 0,
                limit = 1
            };
            // This call uses interface version "2.0", where the other cloud calls here pass "1.0".
            QueryMacSNRspParas_2 rspParas = CalrebexCloudIf.QueryMacSN(reqParas, "2.0");
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetPublicMacFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rspParas.success)
            {
                // Both the first public_mac and the first private_mac of the first record must be
                // non-empty. For example, public_mac ["A","B"] with private_mac ["C"] sets bt_mac
                // to "A" and private_mac to "C". If either list is empty or missing, the else
                // branch is taken.
                if (string.IsNullOrEmpty(rspParas.result.datas?.FirstOrDefault()?.macMap.public_mac?.FirstOrDefault())== false && string.IsNullOrEmpty(rspParas.result.datas?.FirstOrDefault()?.macMap.private_mac?.FirstOrDefault()) == false)
                {
                    bt_mac = rspParas.result.datas[0].macMap.public_mac[0];
                    private_mac = rspParas.result.datas[0].macMap.private_mac[0];
                }
                else
                {
                    // In this branch bt_mac and private_mac keep the values the caller passed in.
                    // The fixed Chinese message becomes the description under GetPublicMacFail.
                    return FunctionHelper.ReturnMessage(AuthMsgCode.GetPublicMacFail, out retMsg, "当前固件需要写入公有MAC，但是云端数据不全，后台配置MAC有问题，请联系产品经理处理");
                }
               
                return true;
            }
            // On cloud failure the ref values are left untouched as well.
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetPublicMacFail, out retMsg, rspParas.errorMsg);
        }

        /// <summary>
        /// 按照SN获取findmy的数据
        /// </summary>
        /// <param name="sn">sn</param>
        /// <param name="rsp">返回的数据</param>
        /// <param name="retMsg">返回的错误信息</param>
        /// <returns></returns>
        public bool GetFindMy(string sn, ref FindmyDataBySnRspParas rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            var reqParas = new FindmyDataBySnReqParas
            {
                sn = sn,
            };
            // rsp is overwritten with the cloud reply in every case, including null. A caller's
            // earlier value does not survive the call.
            rsp = CalrebexCloudIf.GetFindmyDataBySn(reqParas);
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetFindMyFail, out retMsg, rsp.errorMsg);
        }

        /// <summary>
        /// 按照UUID获取findmy的数据
        /// </summary>
        /// <param name="uuid">uid</param>
        /// <param name="rsp">返回结果</param>
        /// <param name="retMsg">出错信息</param>
        /// <returns></returns>
        public bool GetFindMyByUuid(string uuid, ref FindmyDataByUuidRspParas rsp, out AuthResultModel retMsg)
        {
            retMsg = null;
            var reqParas = new FindmyDataByUuidReqParas
            {
                uuid = uuid,
            };
            // This mirrors GetFindMy but is keyed by uuid through GetFindmyDataByUuid. It reports
            // failures with the same GetFindMyFail code and the same mapping: null means
            // PleaseCheckNet, otherwise the cloud's errorMsg.
            rsp = CalrebexCloudIf.GetFindmyDataByUuid(reqParas);
            if (rsp == null)
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.GetFindMyFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.PleaseCheckNet));
            }
            if (rsp.success)
            {
                return true;
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.GetFindMyFail, out retMsg, rsp.errorMsg);
        }
    }
}
