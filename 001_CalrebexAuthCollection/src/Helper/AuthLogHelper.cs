/*
 * Writes the provisioning log into a per-day file under the app-data folder. Writes from several
 * threads are serialised by one static lock, and I/O errors are swallowed.
 */
using System;
using System.Globalization;
using System.IO;
using Calrebex.AuthCollection.Conf;

namespace Calrebex.AuthCollection.Helper
{
    /// <summary>
    /// 授权过程日志: 追加写入 AppData\calrebex\AuthSDK\Log\yyyyMMdd.log
    /// </summary>
    public static class AuthLogHelper
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// 报文时间, 如 2024/9/7 15:27:31
        /// </summary>
        public static string GetSystemTime()
        {
            // The invariant culture keeps "/" as the separator whatever the machine's regional
            // settings.
            return DateTime.Now.ToString("yyyy/M/d HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 追加写入日志文件, 写入失败不影响授权
        /// </summary>
        public static void Write(string log)
        {
            try
            {
                string dir = Path.Combine(AuthBaseInfo.AppDataPath, "calrebex", "AuthSDK", "Log");
                lock (logLock)
                {
                    Directory.CreateDirectory(dir);
                    // The file name uses the local date, so entries after midnight go into the
                    // next day's file.
                    File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), log);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
