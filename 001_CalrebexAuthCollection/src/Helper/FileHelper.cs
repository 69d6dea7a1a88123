/*
 * Computes file MD5 and CRC-32, downloads files and optionally verifies them, checks JSON files
 * and runs an external converter. Each method reports failure through a bool (plus a message where
 * one is given) instead of throwing, except the hash methods, which let file errors escape.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace Calrebex.AuthCollection.Helper
{
    /// <summary>
    /// 文件的下载、MD5、json转换
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// 文件的MD5, 32位小写十六进制
        /// </summary>
        public static string GetMd5(string path)
        {
            return MD5EncryptFile(path);
        }

        /// <summary>
        /// 文件的MD5, 32位小写十六进制
        /// </summary>
        public static string MD5EncryptFile(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                // BitConverter yields "D4-1D-8C-…"; removing dashes and lower-casing gives 32 hex
                // characters such as "d41d8cd98f00b204e9800998ecf8427e".
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 下载文件并与md5比较
        /// </summary>
        public static bool UpdataFileAndEqualmd5(string url, string path, string md5, out string msg)
        {
            if (!Download(url, path, out msg))
            {
                return false;
            }
            string fileMd5 = MD5EncryptFile(path);
            // The comparison ignores case, so an upper-case md5 from the server still matches.
            if (!string.Equals(fileMd5, md5, StringComparison.OrdinalIgnoreCase))
            {
                msg = "文件MD5校验失败:" + fileMd5 + "!=" + md5;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 下载文件并计算CRC32
        /// </summary>
        public static bool UpdataFileAndCrc32(string url, string path, ref string crc32, out string msg)
        {
            if (!Download(url, path, out msg))
            {
                return false;
            }
            // Nothing is compared here; the caller gets the 8-digit upper-case CRC to check
            // itself.
            crc32 = FileToCRC32.GetFileCRC32(path);
            return true;
        }

        /// <summary>
        /// 下载文件, 失败时msg为原因
        /// </summary>
        internal static bool Download(string url, string path, out string msg)
        {
            msg = string.Empty;
            try
            {
                using (WebClient client = new WebClient())
                {
                    // Overwrites any existing file at path; a failed download can leave a partial
                    // file behind.
                    client.DownloadFile(url, path);
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = "文件下载失败:" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 文件内容是否为json对象或数组
        /// </summary>
        public static bool IsStandardJsonString(string path)
        {
            try
            {
                JToken token = JToken.Parse(File.ReadAllText(path));
                // Valid JSON scalars such as "5" or "true" parse without error but are rejected
                // here.
                return token is JObject || token is JArray;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 用转换工具把json配置转成bin: toolPath "json" "binOut"
        /// </summary>
        public static bool ConvertConfigJsonFile(string json, string binOut, string toolPath)
        {
            try
            {
                // Both paths are wrapped in quotes so paths with spaces reach the tool as single
                // arguments.
                ProcessStartInfo info = new ProcessStartInfo(toolPath, "\"" + json + "\" \"" + binOut + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = Process.Start(info))
                {
                    // If the tool is still running after 30 s, HasExited is false and the method
                    // returns false without stopping the tool.
                    process.WaitForExit(30000);
                    return process.HasExited && process.ExitCode == 0 && File.Exists(binOut);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
