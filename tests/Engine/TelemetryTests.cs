using System.IO;
using System.Linq;
using Engine.Win;
using Microsoft.AppCenter.Analytics;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Engine
{
    public class TelemetryTests
    {
        [Fact]
        public void AOneTimeEventIsSentOnce()
        {
            TestEnvironment.Use();
            File.Delete(Path.Combine(AppInfo.DataDirectory, "analyticsState.json"));
            AnalyticsState.ReloadInstance();
            AppCenterHelper.Initialise();

            AppCenterHelper.TrackOneTimeEvent("First scan");
            AppCenterHelper.TrackOneTimeEvent("First scan");

            Assert.Single(Analytics.Events.Where(e => e.Key == "First scan"));
        }
    }
}
