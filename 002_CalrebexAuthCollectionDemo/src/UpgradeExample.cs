/*
 * Checks the AuthCollection assembly for a new version with the upgrade SDK and installs it, using
 * the credentials from AuthCollectionExample. The target directory is worked out first, then the
 * method returns early if upgrading is disabled. Otherwise it subscribes to progress and calls
 * CheckUpgrade. AutoUpgradeSdkVersion runs only when that check returns true, using the authMd
 * value it returned. Exceptions are caught and the closing banner is printed from finally.
 */
using System;
using Calrebex.SdkUpgrade;
using Calrebex.SdkUpgrade.Event;
using Calrebex.SdkUpgrade.Model;

namespace Calrebex.AuthCollection.Demo
{
    /// <summary>
    /// 通过 <see cref="UpgradeExample.RunUpgradeCheckAndDownload"/> 进行授权库升级相关流程。
    /// 与 <see cref="AuthCollectionExample"/> 共用写死的账号，仅供演示。
    /// </summary>
    internal class UpgradeExample
    {
        /// <param name="upgradeEnabled">为 <c>false</c> 时仅打印「未启用升级」后返回，不调用升级 SDK。</param>
        /// <param name="baseDirectory">
        /// 升级 SDK 使用的本地基目录。
        /// 传入 <c>null</c> 或空白时使用当前进程的 <see cref="AppDomain.CurrentDomain"/>.BaseDirectory（含末尾 <c>\\</c>）。
        /// </param>
        public static void RunUpgradeCheckAndDownload(bool upgradeEnabled, string baseDirectory)
        {
            Console.WriteLine();
            Console.WriteLine("========== SdkUpgrade（授权库升级）示例 ==========");

            string userName = AuthCollectionExample._userName;
            string password = AuthCollectionExample._password;
            // Null or blank falls back to the process base directory unchanged. Otherwise trailing
            // slashes and backslashes are removed, so "C:\app\" becomes "C:\app".
            string destBase = string.IsNullOrWhiteSpace(baseDirectory)
                ? AppDomain.CurrentDomain.BaseDirectory
                : baseDirectory.TrimEnd('\\', '/');

            // This return happens before the try, so the closing banner is not printed when
            // upgrading is disabled.
            if (!upgradeEnabled)
            {
                Console.WriteLine("未启用升级");
                return;
            }

            try
            {
                var upgradeSdk = new UpgradeSdk();
                var upgradeInfo = new UpgradeReqInfoModel
                {
                    sftIdentify = "Calrebex.AuthCollection",
                    destFilePath = destBase,
                    isFolderCopy = false,
                    assemblyName = "Calrebex.AuthCollection"
                };
                // The handler is added to a new local SDK object on each call, so repeated runs do
                // not stack handlers on one object.
                upgradeSdk.SdkUpgradeEvent += OnSdkUpgradeProgress;

                // If the check returns false, a non-empty errMsg means an error and an empty one
                // means no upgrade is needed.
                if (!upgradeSdk.CheckUpgrade(userName, password, upgradeInfo, out string authMd, out string errMsg))
                {
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        Console.WriteLine("UpgradeCheckUpgrade 失败: " + errMsg);
                    }
                    else
                    {
                        Console.WriteLine("Upgrade已是最新或无需升级。版本日志目录=" + destBase + "。");
                    }
                    return;
                }

                // If versionHelper is null, the version is printed as an empty string.
                Console.WriteLine("Upgrade检测到新版本，开始 AutoUpgradeSdkVersion: " + (upgradeSdk.versionHelper != null ? upgradeSdk.versionHelper.NewVersion : string.Empty));
                // A null factory name is passed as an empty string.
                string optional = Calrebex.SdkUpgrade.CloudHelperLib.CloudHelper.factoryName ?? string.Empty;
                if (!upgradeSdk.AutoUpgradeSdkVersion(authMd, userName, optional, upgradeInfo, out string upgradeErr))
                {
                    Console.WriteLine("UpgradeAutoUpgradeSdkVersion 失败: " + upgradeErr);
                }
                else
                {
                    Console.WriteLine("UpgradeAutoUpgradeSdkVersion 完成。");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpgradeRunUpgradeCheckAndDownload 异常: " + ex.Message);
            }
            finally
            {
                Console.WriteLine("========== SdkUpgrade 示例结束 ==========");
            }
        }

        private static void OnSdkUpgradeProgress(object sender, SdkUpgradeEventArgs e)
        {
            // Null event arguments are ignored.
            if (e == null) return;
            Console.WriteLine("Upgrade" + $"[{e.Progress}%] {e.Message ?? string.Empty}");
        }
    }
}
