/*
 * Shared helpers for the provisioning classes. It builds failure results from error codes, writes
 * success and stacked-board records under the app-data folder, and reverses MACs. It also
 * downloads files with optional MD5 and size checks through FileHelper. The stacked-board and log
 * writers append and serialise access with locks, so concurrent stations do not interleave lines.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Calrebex.AuthCollection.Code;
using Calrebex.AuthCollection.Conf;
using Calrebex.AuthCollection.Model;

namespace Calrebex.AuthCollection.Helper
{
    /// <summary>
    /// 授权业务类共用的方法
    /// </summary>
    public static class FunctionHelper
    {
        /// <summary>
        /// 返回消息模型, 与AuthBase.ReturnMessage相同, 但message在ret之前
        /// </summary>
        public static bool ReturnMessage<T>(int code, out T retMsg, string message = "", bool ret = false) where T : AuthResultModel, new()
        {
            // Message always comes from the code's description, and the caller's text goes into
            // MessageDetail.
            retMsg = new T()
            {
                Code = code,
                Message = CodeDescription.GetCurrentCodeDesc(code),
                MessageDetail = message
            };
            // ret defaults to false, so callers can write "return ReturnMessage(...)" to fail in
            // one line.
            return ret;
        }

        /// <summary>
        /// 错误码的当前语言描述
        /// </summary>
        public static string GetCurrentCodeDesc(this int code)
        {
            return CodeDescription.GetCurrentCodeDesc(code);
        }

        /// <summary>
        /// 云端注册成功后记录产测工具的测试日志
        /// </summary>
        public static void ProductionTestingToolTestLogReporting(AuthInfoModel authInfo, string uuid)
        {
            // Null-safe throughout, so a missing report model still logs the uuid with empty tool
            // fields.
            AuthReportModel report = authInfo?.ReportModel;
            AuthLogHelper.Write("[" + AuthLogHelper.GetSystemTime() + "] 注册成功 uuid:" + uuid
                + " BurnLibraryVersion:" + report?.BurnLibraryVersion
                + " BurningToolName:" + report?.BurningToolName
                + " BurningToolVersion:" + report?.BurningToolVersion + "\r\n");
        }

        /// <summary>
        /// MAC按字节倒序, 如 112233445566 -> 665544332211, 分隔符(:或-)保留
        /// </summary>
        public static string GetReverseMac(string mac)
        {
            if (string.IsNullOrEmpty(mac)) return mac;
            // A colon takes precedence if both separators are present.
            char sep = mac.Contains(':') ? ':' : mac.Contains('-') ? '-' : '\0';
            if (sep != '\0')
                return string.Join(sep.ToString(), mac.Split(sep).Reverse());
            // Pairs of characters are taken from the end: "112233445566" yields "66","55",…,"11".
            // With odd length the last character is dropped: "12345" gives "3412".
            return string.Concat(Enumerable.Range(0, mac.Length / 2).Reverse().Select(i => mac.Substring(i * 2, 2)));
        }

        /// <summary>
        /// 读取文件到buffer, 成功返回0, 失败返回-1
        /// </summary>
        public static int ReadFileToByteArray(string path, ref byte[] buffer)
        {
            try
            {
                buffer = File.ReadAllBytes(path);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 下载文件到savePath并校验md5, md5为"NONE"时不校验
        /// </summary>
        public static bool DownloadFile(string url, string md5, string savePath)
        {
            // "NONE" is compared case-sensitively; download errors are discarded and only the bool
            // survives.
            return md5 == "NONE" ? FileHelper.Download(url, savePath, out _) : FileHelper.UpdataFileAndEqualmd5(url, savePath, md5, out _);
        }

        /// <summary>
        /// 下载文件到 AppData\calrebex\AuthSDK\{folder}\{fileName}, 校验md5和大小
        /// </summary>
        public static bool DownloadFile(string url, string md5, long size, string folder, string fileName, out string path)
        {
            string dir = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", folder);
            Directory.CreateDirectory(dir);
            path = Path.Combine(dir, fileName);
            // A size of 0 or less skips the length check. Because && short-circuits, the file is
            // not inspected after a failed download.
            return DownloadFile(url, md5, path) && (size <= 0 || new FileInfo(path).Length == size);
        }

        /// <summary>
        /// 保存叠板检测信息(工单授权)
        /// </summary>
        public static void SaveStackedBoardInfo(string runId, string sn, string mac)
        {
            SaveStackedBoard(runId, new StackedBoard { time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SN = sn, mac = mac });
        }

        /// <summary>
        /// 保存叠板检测信息(Token授权)
        /// </summary>
        public static void SaveStackedBoardInfo_Token(string runId, string mac)
        {
            SaveStackedBoard(runId, new StackedBoard_Token { time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), mac = mac });
        }

        private static readonly object stackedBoardLock = new object();

        /// <summary>
        /// 每次运行一个文件, 每块板一行json
        /// </summary>
        private static void SaveStackedBoard(string runId, object board)
        {
            string dir = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", "StackedBoard");
            lock (stackedBoardLock)
            {
                Directory.CreateDirectory(dir);
                // The file is named after runId, so each run gets its own file. Every board
                // appends one JSON line, and earlier lines are never rewritten.
                File.AppendAllText(Path.Combine(dir, runId + ".json"), JsonConvert.SerializeObject(board) + Environment.NewLine);
            }
        }

        /// <summary>
        /// 标签加值
        /// </summary>
        public static string GetString(string label, string value)
        {
            return label + value;
        }
    }
}
