// Stand-in for Calrebex.SdkUpgrade.UpgradeSdk, the maker's SDK upgrade library that the demo calls (002/UpgradeExample.cs)
// and this repository lacks; only the members the demo calls. CheckUpgrade logs in and asks the cloud (stand-in) for the
// published version of info.sftIdentify (GetSdkVersion), and compares it with the version of the assembly
// info.assemblyName in info.destFilePath; AutoUpgradeSdkVersion downloads the published file, checks its MD5 and puts it
// in info.destFilePath. Progress goes out through SdkUpgradeEvent.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using Calrebex.SdkUpgrade.CloudHelperLib;
using Calrebex.SdkUpgrade.Event;
using Calrebex.SdkUpgrade.Model;
using ElleLin;

namespace Calrebex.SdkUpgrade
{
    public class UpgradeSdk
    {
        /// <summary>升级进度</summary>
        public event EventHandler<SdkUpgradeEventArgs> SdkUpgradeEvent;

        /// <summary>最近一次 CheckUpgrade 查到的发布版本</summary>
        public VersionHelper versionHelper;

        private SdkVersionResult published;

        /// <summary>
        /// 登录云端并查询发布版本；发布版本高于本地程序集时返回 true。
        /// 返回 false 且 errMsg 为空表示无需升级；errMsg 非空表示检查失败。authMd 为本次登录的会话，供 AutoUpgradeSdkVersion 使用。
        /// </summary>
        public bool CheckUpgrade(string userName, string password, UpgradeReqInfoModel info, out string authMd, out string errMsg)
        {
            authMd = string.Empty;
            errMsg = string.Empty;
            published = null;
            Report(10, "登录云端");
            var login = CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = userName, password = password }, "1.0");
            if (login == null || !login.success)
            {
                errMsg = login == null ? "云端无应答，请检查网络" : login.errorCode + " " + login.errorMsg;
                return false;
            }
            authMd = login.result;

            Report(30, "查询发布版本: " + info.sftIdentify);
            var rsp = CalrebexCloudIf.CallRemoteInterface<SdkVersionReq, SdkVersionRsp>(new SdkVersionReq { sftIdentify = info.sftIdentify }, "GetSdkVersion", "1.0");
            if (rsp == null || !rsp.success || rsp.result == null)
            {
                errMsg = rsp == null ? "云端无应答，请检查网络" : rsp.errorCode + " " + rsp.errorMsg;
                return false;
            }

            string localFile = Path.Combine(info.destFilePath, info.assemblyName + ".dll");
            Version local = File.Exists(localFile) ? AssemblyName.GetAssemblyName(localFile).Version : new Version(0, 0);
            Version newVersion = new Version(rsp.result.version);
            versionHelper = new VersionHelper { NewVersion = rsp.result.version };
            Report(50, "本地版本 " + local + "，发布版本 " + newVersion);
            if (newVersion <= local)
            {
                return false;
            }
            published = rsp.result;
            return true;
        }

        /// <summary>
        /// 下载 CheckUpgrade 查到的发布文件，校验 MD5 后放入 info.destFilePath（替换同名文件）。
        /// authMd 须是 CheckUpgrade 给出的会话。
        /// </summary>
        public bool AutoUpgradeSdkVersion(string authMd, string userName, string optional, UpgradeReqInfoModel info, out string err)
        {
            err = string.Empty;
            if (published == null)
            {
                err = "未检测到新版本，请先调用 CheckUpgrade";
                return false;
            }
            if (string.IsNullOrEmpty(authMd) || authMd != CalrebexCloudIf.SessionToken)
            {
                err = "登录会话无效，请重新调用 CheckUpgrade";
                return false;
            }

            string target = Path.Combine(info.destFilePath, published.fileName);
            string temp = target + ".download";
            try
            {
                Report(60, "下载 " + published.url);
                using (var web = new WebClient())
                {
                    web.DownloadFile(published.url, temp);
                }
                string md5;
                using (var md = MD5.Create())
                using (var fs = File.OpenRead(temp))
                {
                    md5 = string.Concat(md.ComputeHash(fs).Select(b => b.ToString("x2")));
                }
                Report(80, "校验 MD5 " + md5);
                if (!string.Equals(md5, published.md5, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(temp);
                    err = "MD5 校验失败: " + md5 + " != " + published.md5;
                    return false;
                }
                // 先删后移：正在使用的旧文件保留给已打开它的进程
                File.Delete(target);
                File.Move(temp, target);
                Report(100, "已升级到 " + published.version + ": " + target);
                return true;
            }
            catch (Exception ex)
            {
                if (File.Exists(temp)) File.Delete(temp);
                err = ex.Message;
                return false;
            }
        }

        private void Report(int progress, string message)
        {
            SdkUpgradeEvent?.Invoke(this, new SdkUpgradeEventArgs { Progress = progress, Message = message });
        }
    }

    /// <summary>发布版本</summary>
    public class VersionHelper
    {
        public string NewVersion { get; set; }
    }

    internal class SdkVersionReq : BaseRequest
    {
        public string sftIdentify { get; set; }
    }

    internal class SdkVersionRsp : BaseResponse
    {
        public SdkVersionResult result { get; set; }
    }

    /// <summary>云端发布的 SDK：版本、文件名、下载地址与 MD5</summary>
    internal class SdkVersionResult
    {
        public string version { get; set; }
        public string fileName { get; set; }
        public string url { get; set; }
        public string md5 { get; set; }
    }
}

namespace Calrebex.SdkUpgrade.Event
{
    public class SdkUpgradeEventArgs : EventArgs
    {
        public int Progress { get; set; }

        public string Message { get; set; }
    }
}

namespace Calrebex.SdkUpgrade.Model
{
    /// <summary>升级请求：sftIdentify 为云端发布标识，destFilePath 为本地目录，assemblyName 为要比较版本的程序集</summary>
    public class UpgradeReqInfoModel
    {
        public string sftIdentify;
        public string destFilePath;
        public bool isFolderCopy;
        public string assemblyName;
    }
}

namespace Calrebex.SdkUpgrade.CloudHelperLib
{
    public static class CloudHelper
    {
        /// <summary>工厂名：云端替身不提供，保持为空</summary>
        public static string factoryName;
    }
}
