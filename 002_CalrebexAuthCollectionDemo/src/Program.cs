/*
 * Runs four demos in turn on one thread; an exception in any of them stops those after it.
 */
namespace Calrebex.AuthCollection.Demo
{
    /// <summary>演示入口：依次运行授权库、配网短链、独立授权库与升级示例。</summary>
    internal static class Program
    {
        private static void Main()
        {
            AuthCollectionExample.Run(new AuthCollection());
            ShortLinkExample.Run();
            IndependentAuthExample.Run();
            UpgradeExample.RunUpgradeCheckAndDownload(true, null);
        }
    }
}
