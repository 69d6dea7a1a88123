/*
 * Runs a device's production authorization steps over the Wi-Fi protocol server. The steps are
 * cloud token registration, key-value and signature writes to config partitions, country-code set
 * and verify, a three-step parameter-file push, and HomeKit data write and read-back. Every method
 * returns a bool and leaves its AuthResultModel out parameter null on success. On failure the
 * method builds that result through FunctionHelper.ReturnMessage and returns whatever that call
 * returns. Device replies fail in two tiers: a false transport call is reported as
 * FirmwareRetNull, and a reply whose Ret flag is false is reported as FirmwareRetFail.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Calrebex.AuthCollection.Enums;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using ElleLin;
using Calrebex.Module.ProtocolServer.WiFiCom;
using Calrebex.AuthCollection.Code;

namespace Calrebex.AuthCollection.Auth.AuthBLL
{
    /// <summary>
    /// 默认通信协议WIFI
    /// </summary>
    public partial class WifiAuthBll
    {
        /// <summary>
        /// 注册
        /// </summary>
        /// <returns></returns>
        public bool TokenRegister(AuthInfoModel authInfo, GetMacAndMuidRsp macAndUuid, string modelChipType, ref CloudAuthRspModel rspParas, out AuthResultModel retMsg)
        {
            // Only the cloud request part of authInfo feeds the token request; the whole authInfo
            // is used later only for log reporting.
            var dataInfo = authInfo.cloudAuthReq;
            retMsg = null;
            //四、请求云端平台获取授权码
            TokenAuthReq tokenAuth = new TokenAuthReq
            {
                tokenId = dataInfo.tokenId,
                sftVersion = dataInfo.sftVersion,
                sn = dataInfo.sn,
                muid = dataInfo.muid,
                chipId = ""
            };
            // The MAC always comes from what the device reported, never from the cloud request, so
            // the registered MAC matches the hardware.
            tokenAuth.mac = macAndUuid.Mac;
            // The chip-type match is case-insensitive substring matching, so any type containing
            // esp32, esp8266 or esp8285 (for example "ESP32-C3") uses the device-reported muid;
            // every other type keeps the muid from the cloud request.
            if (modelChipType.ToLower().Contains("esp32") || modelChipType.ToLower().Contains("esp8266") || modelChipType.ToLower().Contains("esp8285"))
                tokenAuth.muid = macAndUuid.Muid;
            // rspParas is passed by ref and overwritten here, so any value the caller passed in is
            // discarded and the caller receives the raw cloud reply, even on failure.
            rspParas = CalrebexCloudIf.CallRemoteInterfaceV1<TokenAuthReq, CloudAuthRspModel>(tokenAuth, "s.pt.dev.production.token.auth", "1.0");
            // A null reply means the cloud call produced no response at all, which is reported as
            // a network problem rather than a registration rejection.
            if (rspParas == null)
            {
                return FunctionHelper.ReturnMessage(CommonMsgCode.PleaseCheckNet, out retMsg);
            }
            if (rspParas.success)
            {
                // Reaching this line requires the reply to carry a result object, because its uuid
                // is read for the test-log report before success is returned.
                FunctionHelper.ProductionTestingToolTestLogReporting(authInfo, rspParas.result.uuid);
                return true;
            }
            else
            {
                // The cloud's own errorMsg is attached so the operator sees the platform's reason
                // for the rejection.
                return FunctionHelper.ReturnMessage(AuthMsgCode.RegisterFail, out retMsg, rspParas.errorMsg);
            }
        }

        /// <summary>
        /// 写入分区数据数据
        /// </summary>
        /// <returns></returns>
        public bool WriteConfigPartition(WriteCertificateKeyEnum writeType, string value, int CRC32, out AuthResultModel retMsg)
        {
            retMsg = null;
            // respStart is reused as the out target of the start, data and finish calls. After
            // each call it holds only the latest reply.
            var respStart = new BaseRsp();
            // Values longer than MAX_PARTITION_PACKAGE_SIZE go through the start/data/finish
            // sequence; values up to that length take the single write-once call in the else
            // branch. Lengths here count UTF-16 characters.
            if (value.Length > MAX_PARTITION_PACKAGE_SIZE)
            {
                //1、开始写入分区
                var reqStart = new GeneralConfigPartitionStartReq { key = writeType.ToString(), size = value.Length };
                // The start request declares the total character count under the key named by the
                // enum value. The device must accept it before any data packet is sent.
                var flag = WifiComServer.GeneralConfigWritePartitionStart(reqStart, out respStart, 1, 3, 300);
                if (!flag)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyStartFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                // A successful transport call can still carry a null reply or Ret false; both
                // abort before any data is sent.
                if (respStart == null || respStart?.Ret == false)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyStartFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                //2、发送分区数据
                for (int i = 0; i < value.Length;)
                {
                    // Each packet carries at most MAX_PARTITION_PACKAGE_SIZE characters. For a
                    // value of length 2.5×M, where M is that limit, packets go at offsets 0, M and
                    // 2M, and the last holds 0.5×M characters because Math.Min takes the remaining
                    // length.
                    var reqData = new GeneralConfigPartitionDataReq();
                    //设置这一包长度
                    var writebuffersize = Math.Min(value.Length - i, MAX_PARTITION_PACKAGE_SIZE);
                    reqData.key = writeType.ToString();
                    reqData.value = value.Substring(i, writebuffersize);
                    // The offset is the character index of this packet within the whole value,
                    // which lets the device place each packet. Any packet failure returns at once,
                    // with no finish step sent.
                    reqData.offset = i;
                    flag = WifiComServer.GeneralConfigWritePartitionData(reqData, out respStart, 1, 3, 300);
                    if (!flag)
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                    if (respStart == null || respStart?.Ret == false)
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    //写入的内容地址增加
                    i += writebuffersize;
                }
                //3、写入结束
                var reqFinish = new GeneralConfigPartitionFinishReq { key = writeType.ToString(), crc32 = CRC32 };
                // The finish request carries the caller-supplied CRC32 for the whole value. This
                // method does not compute that CRC, so the caller must derive it from the same
                // content that was sent.
                flag = WifiComServer.GeneralConfigWritePartitionFinish(reqFinish, out respStart, 1, 50, 300);
                if (!flag)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                if (respStart == null || respStart?.Ret == false)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            else
            {
                // Short path: key and full value go in one write-once request, with no separate
                // start, finish or CRC step.
                var respWrite = new GeneralConfigWriteOnceRsp();
                var reqWrite = new GeneralConfigWriteOnceReq() { key = writeType.ToString(), value = value };
                var flag = WifiComServer.GeneralConfigWriteOnce(reqWrite, out respWrite, 1, 3, 300);
                if (!flag)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                if (respStart == null || respWrite?.ret == false)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCerKeyEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            // Reached only when every step of the chosen path has passed its transport and Ret
            // checks.
            return true;
        }

        /// <summary>
        /// 扫地机签名
        /// </summary>
        /// <returns></returns>
        public bool WriteSweeperSign(string value, out AuthResultModel retMsg)
        {
            retMsg = null;
            var respStart = new BaseRsp();
            // Unlike WriteConfigPartition, the CRC is computed here over the UTF-8 bytes of the
            // value. Size and offsets still count characters, and the two counts agree only when
            // the text is ASCII.
            var crc = FileToCRC32.GetCRC32(Encoding.UTF8.GetBytes(value));
            // Same chunking threshold and three-step sequence as WriteConfigPartition, but under
            // the fixed key "write_sweeperSign" and with sweeper-sign error codes.
            if (value.Length > MAX_PARTITION_PACKAGE_SIZE)
            {
                //1、开始写入分区
                var reqStart = new GeneralConfigPartitionStartReq { key = "write_sweeperSign", size = value.Length };
                // Start fails and returns before any data is sent if the transport call or the
                // device's Ret flag fails.
                var flag = WifiComServer.GeneralConfigWritePartitionStart(reqStart, out respStart, 1, 3, 300);
                if (!flag)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignStartFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                if (respStart == null || respStart?.Ret == false)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignStartFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                //2、发送分区数据
                for (int i = 0; i < value.Length;)
                {
                    var reqData = new GeneralConfigPartitionDataReq();
                    //设置这一包长度
                    var writebuffersize = Math.Min(value.Length - i, MAX_PARTITION_PACKAGE_SIZE);
                    reqData.key = "write_sweeperSign";
                    reqData.value = value.Substring(i, writebuffersize);
                    reqData.offset = i;
                    // Each packet is sent at its character offset. The first failing packet ends
                    // the method without a finish request.
                    flag = WifiComServer.GeneralConfigWritePartitionData(reqData, out respStart, 1, 3, 300);
                    if (!flag)
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                    if (respStart == null || respStart?.Ret == false)
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    //写入的内容地址增加
                    i += writebuffersize;
                }
                //3、写入结束
                var reqFinish = new GeneralConfigPartitionFinishReq { key = "write_sweeperSign", crc32 = crc };
                // The finish request carries the CRC computed above over the whole value.
                flag = WifiComServer.GeneralConfigWritePartitionFinish(reqFinish, out respStart, 1, 50, 300);
                if (!flag)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                if (respStart == null || respStart?.Ret == false)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            else
            {
                var respWrite = new GeneralConfigWriteOnceRsp();
                // Values within the limit are written in a single request under the same fixed
                // key.
                var reqWrite = new GeneralConfigWriteOnceReq() { key = "write_sweeperSign", value = value };
                var flag = WifiComServer.GeneralConfigWriteOnce(reqWrite, out respWrite, 1, 3, 300);
                if (!flag)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                if (respStart == null || respWrite?.ret == false)
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteSweeperSignEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            return true;
        }

        /// <summary>
        /// 设置国家码
        /// </summary>
        /// <param name="req"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool SetCountryCode(SetCountryCodeReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            // rsp is only read after the transport call returns true.
            BaseRsp rsp;
            // A true result only means a reply arrived. The device's own acceptance is the
            // separate Ret flag checked next.
            if (WifiComServer.SetCountryCode(req, out rsp, 1, 50, 60))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.WriteCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
        }
        /// <summary>
        /// 读取国家码
        /// </summary>
        /// <param name="countryCode"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool GetCountryCode(string countryCode, out AuthResultModel retMsg)
        {
            // The connection buffer is cleared before the query, as in the other device reads
            // here, so earlier data is not taken for this reply.
            retMsg = null;
            //值清空
            WifiComServer.ConnectEntity.ClearBuffer();
            GetCountryCodeRsp rsp;
            // The read does not send the expected code; the comparison happens locally after the
            // reply arrives.
            if (WifiComServer.GetCountryCode(out rsp, 1, 50, 60))
            {
                if (rsp.Ret)
                {
                    // Plain string equality is ordinal and case-sensitive, so "cn" would not match
                    // "CN"; a mismatch gets its own CountryCodeMismatch description.
                    if (rsp.Country == countryCode)
                        return true;
                    else
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadCountryCodeFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.CountryCodeMismatch));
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
        /// 文件推送
        /// </summary>
        /// <param name="configpath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool PushConfig(string configpath, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The three steps must run in this order: announce length and CRC, send the chunks,
            // then confirm with the same length and CRC. The first failing step stops the push,
            // and its retMsg is the one returned.
            if (!DownloadOEM(configpath, out retMsg)) return false;
            if (!ParametricFileTransfer(configpath, out retMsg)) return false;
            if (!EndOrCheckFile(configpath, out retMsg)) return false;
            return true;
        }
        /// <summary>
        /// 下载OEM文件：8.10.2 下载配置文件参数
        /// </summary>
        /// <param name="configpath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool DownloadOEM(string configpath, out AuthResultModel retMsg)
        {
            retMsg = null;
            // The 10-byte array is only a placeholder passed by ref. The CRC and length below are
            // taken from whatever array the file read leaves in buff.
            var buff = new byte[10];
            // ReadFileToByteArray returning 0 is treated as a successful read; any other value
            // ends with ReadConfFileFail.
            if (FunctionHelper.ReadFileToByteArray(configpath, ref buff) == 0)
            {
                var crc32 = FileToCRC32.GetCRC32(buff);
                // The device is told the total length and CRC before any chunk arrives, and
                // EndOrCheckFile later sends the same pair for confirmation.
                var reqParas = new DownloadOrCheckFile() { Crc32 = crc32, Len = buff.Length };
                WifiComServer.ConnectEntity.ClearBuffer();
                BaseRsp rsp;
                if (WifiComServer.DownloadFile(reqParas, out rsp, 1, 50, 60))
                {
                    if (rsp.Ret)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.DownConfFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
                return FunctionHelper.ReturnMessage(AuthMsgCode.DownConfFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
            return FunctionHelper.ReturnMessage(AuthMsgCode.DownConfFileFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadConfFileFail));
        }
        /// <summary>
        /// 参数文件传输
        /// </summary>
        /// <param name="configpath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool ParametricFileTransfer(string configpath, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Chunk size is fixed at 256 bytes here, independent of MAX_PARTITION_PACKAGE_SIZE.
            var buffsize = 256;
            var buff = new byte[200000];
            // Only a result of -1 aborts here. The chunk count is derived from buff.Length, so it
            // follows whatever array the read leaves in buff.
            var readResult = FunctionHelper.ReadFileToByteArray(configpath, ref buff);
            if (readResult == -1) return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.OEMFileDownloadFail));
            // Integer division gives full chunks, and a remainder adds one more. For a 600-byte
            // file: 600/256 = 2, 600 % 256 = 88, so num = 3.
            var num = Convert.ToInt32(buff.Length / buffsize);
            num = buff.Length % buffsize == 0 ? num : num + 1;
            for (int i = 1; i <= num; i++)
            {
                // Only the last chunk is shorter. In the 600-byte example the sizes are 256, 256
                // and 600 − 2×256 = 88, copied from offsets 0, 256 and 512.
                var size = (i == num) ? buff.Length - (i - 1) * buffsize : buffsize;
                var data = new byte[size];
                Array.Copy(buff, (i - 1) * buffsize, data, 0, i == num ? buff.Length - (i - 1) * buffsize : buffsize);
                // The buffer is cleared and the code waits 30 ms before every chunk, so each reply
                // is read fresh. The wait also spaces out consecutive sends.
                WifiComServer.ConnectEntity.ClearBuffer();
                Thread.Sleep(30);
                BaseRsp rsp;
                // Each chunk must be acknowledged with Ret true before the next is sent; the first
                // failure stops the transfer with the remaining chunks unsent.
                if (WifiComServer.ParametricFileTransfer(data, out rsp, 1, 500, 20))
                {
                    if (!rsp.Ret)
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ParamFileTransferFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
            }
            return true;
        }
        /// <summary>
        /// 8.10.4 测试结束或查询当前参数文件下载状态
        /// </summary>
        /// <param name="configpath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool EndOrCheckFile(string configpath, out AuthResultModel retMsg)
        {
            retMsg = null;
            // As in DownloadOEM, the file is read again independently, so it must be unchanged
            // since the earlier steps for the CRC and length to match.
            var buff = new byte[10];
            if (FunctionHelper.ReadFileToByteArray(configpath, ref buff) == 0)
            {
                var crc32 = FileToCRC32.GetCRC32(buff);
                var reqParas = new DownloadOrCheckFile() { Crc32 = crc32, Len = buff.Length };
                WifiComServer.ConnectEntity.ClearBuffer();
                BaseRsp rsp;
                // The device checks the received parameter file against this length and CRC; a
                // false Ret is reported as a failed end of configuration writing.
                if (WifiComServer.EndOrCheckFile(reqParas, out rsp, 1, 50, 60))
                {
                    if (rsp.Ret)
                    {
                        return true;
                    }
                    else
                    {
                        return FunctionHelper.ReturnMessage(AuthMsgCode.WriteConfEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                    }
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteConfEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteConfEndFail, out retMsg, CodeDescription.GetCurrentCodeDesc(AuthMsgCode.ReadConfFileFail));
            }
        }
        /// <summary>
        /// 写HOMEKIT
        /// </summary>
        /// <param name="req"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public bool HomekitDataWrite(SetHomekitAtokenReq req, out AuthResultModel retMsg)
        {
            retMsg = null;
            // Clearing the buffer before the write keeps stale data out of the reply for this
            // request.
            WifiComServer.ConnectEntity.ClearBuffer();
            BaseRsp rsp;
            // The whole HomeKit record goes in one request. The result is only confirmed by
            // ReadHomekit, which compares the stored fields against the same request object.
            if (WifiComServer.SetHomekitAtoken(req, out rsp, 1, 5, 2000))
            {
                if (rsp.Ret)
                {
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.WriteHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }
        /// <summary>
        /// 读HOMEKIT
        /// </summary>
        /// <returns></returns>
        public bool ReadHomekit(SetHomekitAtokenReq cloudReq, out AuthResultModel retMsg)
        {
            retMsg = null;
            WifiComServer.ConnectEntity.ClearBuffer();
            GetHomekitAtokenRsp rsp;
            // The read takes no arguments; every check below compares the device's reply with
            // cloudReq, the request that was written.
            if (WifiComServer.GetHomekitAtoken(out rsp, 1, 5, 2000))
            {
                if (rsp.Ret)
                {
                    // The serial number is compared only when the device returned a non-empty one.
                    // An empty or missing Sn in the reply skips this check.
                    if (!string.IsNullOrEmpty(rsp.Sn) && !cloudReq.Sn.Equals(rsp.Sn))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SN) + ",Send->" + cloudReq.Sn + ",recv->" + rsp.Sn;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    // The fields are checked in a fixed order and the first mismatch ends the
                    // method. Its message holds the field's description plus the sent and received
                    // values. Each cloudReq field read here must be non-null, since Equals is
                    // called on it.
                    if (!cloudReq.AccessoryName.Equals(rsp.AccessoryName))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_AccessName) + ",Send->" + cloudReq.AccessoryName + ",recv->" + rsp.AccessoryName;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    if (!cloudReq.Manufacture.Equals(rsp.Manufacture))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Manufacture) + ",Send->" + cloudReq.Manufacture + ",recv->" + rsp.Manufacture;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    if (!cloudReq.Atoken.Equals(rsp.Atoken))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Atoken) + ",Send->" + cloudReq.Atoken + ",recv->" + rsp.Atoken;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    if (!cloudReq.Auuid.Equals(rsp.Auuid))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Auuid) + ",Send->" + cloudReq.Auuid + ",recv->" + rsp.Auuid;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    if (!cloudReq.Model.Equals(rsp.Model))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_Model) + ",Send->" + cloudReq.Model + ",recv->" + rsp.Model;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    if (!cloudReq.SetupSalt.Equals(rsp.SetupSalt))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SetupSalt) + ",Send->" + cloudReq.SetupSalt + ",recv->" + rsp.SetupSalt;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    if (!cloudReq.SetupVerify.Equals(rsp.SetupVerify))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SetupVerify) + "->" + cloudReq.SetupVerify + ",recv->" + rsp.SetupVerify;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    if (!cloudReq.SetupId.Equals(rsp.SetupId))
                    {
                        var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SetupId) + ",Send->" + cloudReq.SetupId + ",recv->" + rsp.SetupId;
                        return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                    }
                    //当ver=2.0时
                    if (rsp.Ver == "2.0")
                    {
                        // ProductData and SetupCode are compared only when the device reports
                        // version "2.0"; for any other Ver string they are ignored.
                        if (!cloudReq.ProductData.Equals(rsp.ProductData))
                        {
                            var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_ProductData) + ",Send->" + cloudReq.ProductData + ",recv->" + rsp.ProductData;
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                        }
                        if (!cloudReq.SetupCode.Equals(rsp.SetupCode))
                        {
                            var msg = CodeDescription.GetCurrentCodeDesc(AuthMsgCode.HomeKitCheckFail_SetupCode) + ",Send->" + cloudReq.SetupCode + ",recv->" + rsp.SetupCode;
                            return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, msg);
                        }
                    }
                    // Reached only when every compared field matched, including the two
                    // version-2.0 fields where they apply.
                    return true;
                }
                else
                {
                    return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetFail));
                }
            }
            else
            {
                return FunctionHelper.ReturnMessage(AuthMsgCode.ReadHomeKitFail, out retMsg, CodeDescription.GetCurrentCodeDesc(CommonMsgCode.FirmwareRetNull));
            }
        }
    }
}
