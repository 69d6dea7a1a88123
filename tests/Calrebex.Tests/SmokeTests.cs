using Xunit;
namespace Calrebex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.True(new ElleLin.BaseResponse { success = true }.success); }
    }
}
