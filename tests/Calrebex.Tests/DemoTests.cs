using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Calrebex.Tests
{
    public class DemoTests
    {
        /// <summary>
        /// The built demo as shipped, run as a user runs it (stubs/run-demo.sh: cloud stand-in, module stand-in on COM5, Mono):
        /// each example runs to its result.
        /// </summary>
        [Fact]
        public void Demo_AsShipped_RunsEveryExampleToItsResult()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Calrebex.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            var start = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs", "run-demo.sh") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["RUN_DEMO_NO_BUILD"] = "1";
            start.EnvironmentVariables.Remove("CALREBEX_CLOUD_URL");
            // the program's files (Mono's ApplicationData) go to a temporary directory, not the user's ~/.config
            string appData = Path.Combine(Path.GetTempPath(), "calrebex-demo-" + Guid.NewGuid().ToString("N"));
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = appData;
            string output;
            try
            {
                using (Process run = Process.Start(start))
                {
                    var error = run.StandardError.ReadToEndAsync();
                    output = run.StandardOutput.ReadToEnd();
                    Assert.True(run.WaitForExit(360000), "the demo did not end");
                    Assert.True(run.ExitCode == 0, output + error.Result);
                }
            }
            finally
            {
                if (Directory.Exists(appData)) Directory.Delete(appData, true);
            }

            // Logged in: the examples start.
            Assert.Contains("========== AuthCollection（授权库）示例 ==========", output);
            // The Wi-Fi module on COM5 authorized by token (the demo labels that line BluetoothAuth).
            Assert.Matches(@"\[BluetoothAuth 返回\] ok=True amount=[1-9]\d*\r?\n", output);
            // Bluetooth on an empty port: failed, with its code and description.
            Assert.Matches(@"\[BluetoothAuth 返回\] ok=False amount=0 code=-?\d+ \S+", output);
            // The short-link calls skipped on their placeholders.
            Assert.Contains("[ShortLink] 跳过：请配置 AuthCollectionExample._tokenID 与 ShortLinkExample._demoUuid。", output);
            Assert.Contains("[ShortLink] 跳过：请配置 ShortLinkExample._demoUuid 与 _demoAppId。", output);
            Assert.Contains("[ShortLink] 跳过：请配置 ShortLinkExample._demoShortUrl。", output);
            // IndependentAuth: the order and the token session on COM5, each to its summary.
            Assert.Matches(@"\[IndependentAuth\] 工单 成功: total=\d+ used=[1-9]\d* mac=[0-9A-F]{12} uuid=\S+", output);
            Assert.Matches(@"\[IndependentAuth\] Token 成功: total=\d+ used=[1-9]\d* mac=[0-9A-F]{12} uuid=\S+", output);
            // The upgrade check ends with its result.
            Assert.Matches(@"Upgrade已是最新或无需升级。[^\n]*\n========== SdkUpgrade 示例结束 ==========", output);
        }
    }
}
