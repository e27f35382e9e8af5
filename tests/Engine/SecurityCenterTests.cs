using System.Linq;
using Branding.Desktop;
using Engine.Win.wsc;
using Xunit;

namespace Security.Tests.Engine
{
    public class SecurityCenterTests
    {
        [Fact]
        public void TheProductIsRegisteredWithItsStateAndRemovedAgain()
        {
            TestEnvironment.Use();
            WSCHelper.Install();
            WSCHelper.SetProductState(WscHelperState.On, true);

            // Single also checks that the product is registered exactly once.
            var product = WSCHelper.ListProducts().Single(p => p.Name == Config.Instance.BrandDisplayName);
            Assert.Equal("On", product.State);
            Assert.True(product.UpToDate);
            Assert.EndsWith(Config.Instance.BrandName + "Installer.exe", product.RemediationPath);

            WSCHelper.Uninstall();
            // After Uninstall no product is listed at all.
            Assert.Empty(WSCHelper.ListProducts());
        }
    }
}
