using System;
using System.IO;
using Calrebex.AuthCollection.Conf;
using Calrebex.AuthCollection.Model;
using Calrebex.Stubs.Cloud;
using ElleLin;
using Xunit;

namespace Calrebex.Tests
{
    /// <summary>An authorization or second check of AuthCollection, as the tests hand them around.</summary>
    public delegate bool AuthCall(string target, int number, AuthInfoModel authInfo, out AuthResultModel retMsg, out int successAmount);

    /// <summary>
    /// Starts the cloud stand-in on a free loopback port, points CalrebexCloudIf at it and logs in with the demo's
    /// placeholder account; the program's files (AuthBaseInfo.AppDataPath) go to a temporary directory removed after.
    /// </summary>
    public class CloudFixture : IDisposable
    {
        private readonly string appData = Path.Combine(Path.GetTempPath(), "calrebex-tests-" + Guid.NewGuid().ToString("N"));

        public CloudStandIn Cloud { get; } = new CloudStandIn();

        public CloudFixture()
        {
            AuthBaseInfo.AppDataPath = appData;
            Cloud.Start();
            CalrebexCloudIf.BaseUrl = Cloud.BaseUrl;
            Assert.True(CalrebexCloudIf.UserLogin(new UserLoginReqParas { username = "your_userName", password = "your_password" }, "1.0").success);
        }

        public void Dispose()
        {
            Cloud.Stop();
            try { Directory.Delete(appData, true); } catch (IOException) { }
        }
    }

    /// <summary>Tests that use CalrebexCloudIf's process-wide address and session, or AuthBaseInfo.AppDataPath, share this collection.</summary>
    [CollectionDefinition("cloud")]
    public class CloudCollection : ICollectionFixture<CloudFixture> { }
}
