/*
 * Supplies the shared plumbing for authorization classes: four events (progress, port log,
 * message, business data) raised through reused argument objects, plus loading or seeding a JSON
 * config under the app data folder. It also downloads per-device files into a folder named by the
 * token's result id. The download helpers reuse a cached file when its MD5 matches or, for
 * door-lock files, when the URL contains its file name, and otherwise fetch it through FileHelper.
 * Failures come back as a false return plus an AuthResultModel built by ReturnMessage, whose text
 * comes from CodeDescription. GetPortLog turns each sent or received packet into a hex line and a
 * decoded line appended to a running log string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Conf;
using Calrebex.AuthCollection.Event;
using Calrebex.AuthCollection.Helper;
using Calrebex.AuthCollection.Model;
using Calrebex.Model;
using Calrebex.Module;
using Calrebex.Util;

namespace Calrebex.AuthCollection.Auth
{
    public class AuthBase
    {
        public bool logEncrypt = false;
        /// <summary>
        /// 推送授权过程数据
        /// </summary>
        public string logData = "";
        /// <summary>
        /// 授权进度
        /// </summary>
        public event ProgressEventHandler AuthProgressEvent;
        /// <summary>
        /// 授权过程日志
        /// </summary>
        public event LogEventHandler AuthLogEvent;
        /// <summary>
        /// 消息推送
        /// </summary>
        public event MessageEventHandler AuthMessageEvent;
        /// <summary>
        /// 授权业务数据推送
        /// </summary>
        public event AuthDataEventHandler AuthDataEvent;

        /// <summary>
        /// One argument object per event is created once and reused: each Send method overwrites
        /// its fields and then raises the event, so a handler that keeps the object will see values
        /// from later calls.
        /// </summary>
        protected ProgressEventArgs progressArgs = new ProgressEventArgs();
        protected LogEventArgs logArgs = new LogEventArgs();
        protected MessageEventArgs messageArgs = new MessageEventArgs();
        protected AuthDataEventArgs authDataArgs = new AuthDataEventArgs();

        /// <summary>
        /// 推送授权进度，点击事件后，在代理中触发
        /// </summary>
        /// <param name="code"></param>
        /// <param name="progress"></param>
        public void SendAuthProgress(int code, int progress)
        {
            // With no subscriber the method returns before looking up the code description, so
            // nothing is computed.
            if (AuthProgressEvent == null) return;
            this.progressArgs.Code = code;
            this.progressArgs.Message = CodeDescription.GetCurrentCodeDesc(code);
            this.progressArgs.Progress = progress;
            // Events are raised with a null sender, and the message is the description looked up
            // for the code.
            this.AuthProgressEvent(null, this.progressArgs);
        }

        /// <summary>
        /// 发送日志信息
        /// </summary>
        /// <param name="logData"></param>
        protected void SendLogProgress(ComLogInfo logData)
        {
            if (this.AuthLogEvent == null) return;
            this.logArgs.LogData = logData;
            this.AuthLogEvent.Invoke(null, this.logArgs);
        }

        /// <summary>
        /// 推送消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="messageDetial"></param>
        protected void SendMessageProgress(string message, string messageDetial = "")
        {
            if (this.AuthMessageEvent == null) return;
            this.messageArgs.Message = message;
            this.messageArgs.MessageDetail = messageDetial;
            this.AuthMessageEvent.Invoke(null, this.messageArgs);
        }
        /// <summary>
        /// 推送授权业务数据
        /// </summary>
        /// <param name="authDataRsp"></param>
        protected void SendAuthData(AuthDataRsp authDataRsp)
        {
            if (this.AuthDataEvent == null) return;
            this.authDataArgs.AuthDataRsp = authDataRsp;
            this.AuthDataEvent.Invoke(null, this.authDataArgs);
        }

        /// <summary>
        /// Returns the SDK config with retMsg null on success, or null plus an AuthConfigFail
        /// result carrying the exception text on any exception.
        /// </summary>
        protected AuthConfigModel ReadConfig(out AuthResultModel retMsg)
        {
            try
            {
                retMsg = null;
                AuthConfigModel authConfig = new AuthConfigModel();
                // The config lives in AppDataPath/calrebex/AuthSDK/AuthSdkConfig.json, and the
                // folder is created first so the later write does not fail for a missing
                // directory.
                string authSdkInfoPath = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK");
                if (!Directory.Exists(authSdkInfoPath))
                {
                    Directory.CreateDirectory(authSdkInfoPath);
                }

                string sdkConfigPath = Path.Combine(authSdkInfoPath, "AuthSdkConfig.json");
                if (File.Exists(sdkConfigPath))
                {
                    authConfig = null;
                    string json = File.ReadAllText(sdkConfigPath);
                    authConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<AuthConfigModel>(json);
                }

                // When no file existed, the default-constructed model is written out indented as
                // UTF-8, so later runs read it back instead.
                if (!File.Exists(sdkConfigPath))
                {
                    string authConfigStr = JsonConvert.SerializeObject(authConfig, Formatting.Indented);
                    File.WriteAllText(sdkConfigPath, authConfigStr, Encoding.UTF8);
                }
                return authConfig;
            }
            catch (Exception ex)
            {

                this.ReturnMessage(CommonMsgCode.AuthConfigFail, out retMsg, false, "读取授权配置文件异常，参数:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Makes sure the firmware config file for the token exists locally and matches the token's
        /// firmwareConfigMd5, downloading it when needed; confFilePath is set before any download
        /// is attempted.
        /// </summary>
        protected bool DownLoadConfigFile(AuthInfoModel authInfo, out string confFilePath, out AuthResultModel retMsg)
        {
            confFilePath = string.Empty;
            try
            {
                retMsg = null;
                string confPath = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", authInfo.m_tokenInfo.result.id) + Path.DirectorySeparatorChar;
                if (!Directory.Exists(confPath))
                {
                    Directory.CreateDirectory(confPath);
                }
                // For example, fingerprint "fp1" and firmwareVersion "2.0" give
                // AppDataPath/calrebex/AuthSDK/<id>/fp1_2.0.json, so each firmware version of a
                // device has its own cached file.
                confFilePath = confPath + authInfo.m_tokenInfo.result.fingerprint + "_" + authInfo.m_tokenInfo.result.firmwareVersion + ".json";
                if (File.Exists(confFilePath))
                {
                    // A cached file whose MD5 equals the token's value is used without touching
                    // the network; a mismatch falls through to the download.
                    if (FileHelper.GetMd5(confFilePath) == authInfo.m_tokenInfo.result.firmwareConfigMd5)
                    {
                        return true;
                    }
                }

                // Without a URL the method fails with ConfFileDownloadFail instead of trying to
                // download.
                if (authInfo.m_tokenInfo.result.firmwareConfigUrl == null)
                {
                    return this.ReturnMessage(AuthMsgCode.ConfFileDownloadFail, out retMsg, false, "配置文件下载链接为空！");
                }
                else
                {
                    // UpdataFile repeats the MD5 check before fetching, and any false from it is
                    // reported as a network problem.
                    if (!UpdataFile(authInfo.m_tokenInfo.result.firmwareConfigUrl, confFilePath, authInfo.m_tokenInfo.result.firmwareConfigMd5))
                    {
                        return this.ReturnMessage(AuthMsgCode.ConfFileDownloadFail, out retMsg, false, "请检查网络！");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return this.ReturnMessage(AuthMsgCode.ConfFileDownloadFail, out retMsg, false, ex.Message);
            }
        }
        /// <summary>
        /// Fetches a door-lock file into the same per-id folder and returns its path and CRC32
        /// text; on a download failure retMsg carries only the helper's message, with no Code set.
        /// </summary>
        protected bool DownLoadDoorlockFile(AuthInfoModel authInfo, string url, out string filePath, out string crc32, out AuthResultModel retMsg)
        {
            filePath = string.Empty;
            crc32 = string.Empty;
            try
            {
                retMsg = null;
                string confPath = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", authInfo.m_tokenInfo.result.id) + Path.DirectorySeparatorChar;
                if (!Directory.Exists(confPath))
                {
                    Directory.CreateDirectory(confPath);
                }
                // Path.GetFileName keeps the part after the last slash, so a URL ending in
                // "a/b/lock_v2.bin" is stored as lock_v2.bin.
                filePath = confPath + Path.GetFileName(url);

                if (!DoorLockFileUpdataFile(url, filePath, ref crc32, out string msg))
                {
                    retMsg = new AuthResultModel()
                    {
                        Message = msg
                    };
                    return false;
                }
   
                return true;
            }
            catch (Exception ex)
            {
                return this.ReturnMessage(AuthMsgCode.ConfFileDownloadFail, out retMsg, false, ex.Message);
            }
        }
        /// <summary>
        /// 返回消息模型
        /// </summary>
        /// <param name="code"></param>
        /// <param name="retMsg"></param>
        /// <param name="ret"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        protected bool ReturnMessage(int code, out AuthResultModel retMsg, bool ret = false, string errMsg = "")
        {
            // Packs the code, its looked-up description and the detail text into a new result and
            // returns ret unchanged. Callers can therefore fill retMsg and exit with false in one
            // return statement.
            retMsg = new AuthResultModel()
            {
                Code = code,
                Message = CodeDescription.GetCurrentCodeDesc(code),
                MessageDetail = errMsg
            };
            return ret;
        }

        /// <summary>
        /// 返回消息模型
        /// </summary>
        /// <param name="authResultModel"></param>
        /// <param name="retMsg"></param>
        /// <param name="ret"></param>
        /// <returns></returns>
        protected bool ReturnMessage(AuthResultModel authResultModel, out AuthResultModel retMsg, bool ret = false)
        {
            // Copies the three fields into a new object, so later changes to retMsg do not touch
            // the source model.
            retMsg = new AuthResultModel()
            {
                Code = authResultModel.Code,
                Message = authResultModel.Message,
                MessageDetail = authResultModel.MessageDetail
            };
            return ret;
        }
        /// <summary>
        /// Succeeds only if every cloud instruction appears in the local list, and the first
        /// missing one stops the loop and is named in errorInstruction. An empty cloud list passes.
        /// For example, local {"homekit"} against cloud {"homekit","boot_pic"} fails on "boot_pic".
        /// </summary>
        protected bool CheckInstructions(List<string> localInstructions, List<string> cloudInstructions, out string errorInstruction)
        {
            errorInstruction = string.Empty;
            foreach (var item in cloudInstructions)
            {
                if (!localInstructions.Contains(item))
                {
                    errorInstruction = "生产凭证中包含了"+item+"高级功能，但是工具授权不支持该功能的生产！";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 检查云授权接口需要传递的参数
        /// </summary>
        /// <param name="authInfo"></param>
        /// <returns></returns>
        protected bool CloudAuthCheck(AuthInfoModel authInfo, out int Code)
        {
            // The checks run in the order order code, request id, SN, and Code holds the first one
            // that fails; on success Code stays -1, the same value as CommonMsgCode.Exception.
            Code = -1;
            if (string.IsNullOrEmpty(authInfo.orderCode))
            {
                Code = CommonMsgCode.NoOrderCode;
                return false;
            }

            if (string.IsNullOrEmpty(authInfo.cloudAuthReq.requestId))
            {
                Code = CommonMsgCode.NoRequestId;
                return false;
            }

            if (string.IsNullOrEmpty(authInfo.cloudAuthReq.sn))
            {
                Code = CommonMsgCode.NoSnCode;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true without downloading when the file exists with the expected MD5; otherwise
        /// FileHelper downloads it and compares it against md5, and the helper's message is
        /// discarded.
        /// </summary>
        private bool UpdataFile(string url, string path, string md5)
        {
            if (File.Exists(path))
            {
                if (!EqualUpdataFile(path, md5))
                {
                    string msg = string.Empty;
                    return FileHelper.UpdataFileAndEqualmd5(url, path, md5, out msg);
                }
            }
            else
            {
                return FileHelper.UpdataFileAndEqualmd5(url, path, md5, out string msg);
            }
            return true;
        }

        /// <summary>
        /// Here freshness is judged by name: an existing file is kept when the URL contains its
        /// file name, and its CRC32 is then computed locally; otherwise the helper downloads the
        /// file and sets crc32.
        /// </summary>
        private bool DoorLockFileUpdataFile(string url, string path, ref string crc32, out string msg)
        {
            msg = string.Empty;
            if (File.Exists(path))
            {
                if (!EqualUpdataFileByName(path, url))
                {
                    return FileHelper.UpdataFileAndCrc32(url, path, ref crc32, out msg);
                }
                else
                {
                    crc32 = FileToCRC32.GetFileCRC32(path);
                }
            }
            else
            {
                return FileHelper.UpdataFileAndCrc32(url, path, ref crc32, out msg);
            }
            return true;
        }

        private bool EqualUpdataFile(string path, string md5)
        {
            string md5A = FileHelper.MD5EncryptFile(path);
            return md5A == md5;
        }
        private bool EqualUpdataFileByName(string path, string url)
        {
            FileInfo finfo = new FileInfo(path);
            // Contains is a plain substring test, so a file named "a.bin" also matches a URL
            // ending in "data.bin".
            return url.Contains(finfo.Name);
        }
        /// <summary>
        /// Appends to logMsg a header line such as "[port:time] SEND：AA BB", followed by a "解析:"
        /// line with the decoded payload. Any exception is swallowed, leaving logMsg with whatever
        /// had been appended so far.
        /// </summary>
        protected void GetPortLog(ref string logMsg, string port, ComLogInfo comLog)
        {
            try
            {
                string tipHead = "";
                // 收发报文的标识头 如:[UART:2024/9/7 15:27:31]
                string sendOrRece = "[" + port + ":" + AuthLogHelper.GetSystemTime() + "] ";
                // Any other OpType leaves tipHead empty, so the line holds only "：" and the hex
                // after the header.
                if (comLog.OpType == OperateType.Send)
                {
                    tipHead = "SEND";
                }
                else if (comLog.OpType == OperateType.Receive)
                {
                    tipHead = "RECEIVE";
                }
                string denText = CommunicationHelper.ConvertByteToHexString(comLog.Data, -1, " ");
                string decodeTip = "解析:";
                if (comLog.OpType == OperateType.Send)
                {
                    // A send whose hex and empty-parameter decode lines already end the log is
                    // skipped, so a repeated empty send is not logged twice in a row.
                    string frame1 = denText.Trim() + "\r\n" + decodeTip + "空参数\r\n";
                    if (logMsg.EndsWith(frame1))
                    {
                        return;
                    }
                }
                logMsg = logMsg + sendOrRece + (tipHead + "：" + denText).Trim() + "\r\n";

                BasicFrame frame = new BasicFrame();
                byte[] msg = new byte[100];
                // The frame parse decides the second line: a parsed frame shows its payload as
                // text, while a failed parse (frame null) shows the raw bytes as text.
                CommunicationHelper.ExtractFrame<BasicFrame>(comLog.Data, null, out frame, out msg);
                if (frame != null)
                {
                    // Only a zero-length payload prints 空参数; a null payload fails this comparison
                    // and goes to the text conversion.
                    if (frame.Data?.Length == 0)
                    {
                        denText = "空参数";
                    }
                    else
                        denText = (CommunicationHelper.ConvertByteToString(frame.Data) ?? "").Trim();
                }
                else // 如果解包失败，需要将收到的原始数据转ASCII码打印出来
                    denText = (CommunicationHelper.ConvertByteToString(comLog.Data) ?? "").Trim();

                logMsg = logMsg + decodeTip + denText + "\r\n";
            }
            catch (Exception)
            {

            }
        }
    }
}
