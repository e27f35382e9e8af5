using System.IO;
using System.Linq;
using CyleRia.User;
using Engine.Win;
using Newtonsoft.Json;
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
            // The state file is deleted so "First scan" counts as not yet sent; the second call
            // must then be dropped.
            File.Delete(Path.Combine(AppInfo.DataDirectory, "analyticsState.json"));
            AnalyticsState.ReloadInstance();
            AppCenterHelper.Initialise();

            AppCenterHelper.TrackOneTimeEvent("First scan");
            AppCenterHelper.TrackOneTimeEvent("First scan");

            Assert.Single(Analytics.Events.Where(e => e.Key == "First scan"));
        }

        [Fact]
        public void AnEventForFreeAndPaidAccountsIsNotSentForATrial()
        {
            TestEnvironment.Use();
            AppCenterHelper.Initialise();
            // Free, trial and paid accounts in that order; the FreeAndPaid filter lets the first
            // and last through, hence 2.
            foreach (var account in new object[] { new { }, new { PlanCode = "plan", PlanIsEvaluation = true }, new { PlanCode = "plan" } })
            {
                File.WriteAllText(Path.Combine(AppInfo.DataDirectory, "account.json"), JsonConvert.SerializeObject(account));
                Account.ReloadInstance();
                AppCenterHelper.TrackEvent("Add-on expired", filter: AccountTypeFilter.FreeAndPaid);
            }

            Assert.Equal(2, Analytics.Events.Count(e => e.Key == "Add-on expired"));
        }
    }
}
