using System.Linq;
using Branding.Desktop;
using Engine.Win.wsc;
using SCAPISharp;
using Xunit;

namespace Security.Tests.Engine
{
    public class SecurityCenterTests
    {
        [Fact]
        public void TheProductIsRegisteredWithItsStateAndRemovedAgain()
        {
            TestEnvironment.Use();
            var helper = new VistaPlusWSCHelper();
            helper.Install();
            helper.SetProductState(WscHelperState.On, true);

            var product = new Scapi().GetSecurityProviders().Single(p => p.Name == Config.Instance.BrandDisplayName);
            Assert.Equal("On", product.State);
            Assert.True(product.UpToDate);
            Assert.EndsWith(Config.Instance.BrandName + "Installer.exe", product.RemediationPath);

            helper.Uninstall();
            Assert.Empty(new Scapi().GetSecurityProviders());
        }
    }
}
