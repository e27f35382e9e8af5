using System;
using System.IO;
using CyleRia.User;
using Newtonsoft.Json;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Base
{
    public class AccountTests
    {
        public AccountTests() => TestEnvironment.Use();

        /// <summary>
        /// Writes account.json and reloads, so the returned Instance reflects only this object.
        /// </summary>
        private static Account Stored(object account)
        {
            File.WriteAllText(Path.Combine(AppInfo.DataDirectory, "account.json"), JsonConvert.SerializeObject(account));
            Account.ReloadInstance();
            return Account.Instance;
        }

        [Fact]
        public void ANewInstallHoldsNoLicence()
        {
            // An empty object has no plan, so it counts as an expired free-scan trial with no
            // licence.
            var account = Stored(new { });
            Assert.True(account.IsFreeScanTrial);
            Assert.True(account.IsExpired);
            Assert.False(account.IsPaid);
            Assert.False(account.DeviceIsLicenced);
            Assert.False(account.DeviceIsLicencedOrEvaluationActive);
            Assert.False(account.IsActivePaidOrTrial);
        }

        [Fact]
        public void APaidPlanLicencesTheDeviceOnlyUntilItExpires()
        {
            var account = Stored(new { PlanCode = "plan", PlanExpires = DateTime.UtcNow.AddDays(3), LicencedDevice = true });
            Assert.True(account.IsPaidAndNotExpired);
            Assert.True(account.DeviceIsLicenced);
            // Expiry is a little under 3 days away by the time it is read, so the whole days round
            // down: 2 days 23:59:59 gives 2.
            Assert.Equal(2, account.DaysUntilExpiry);

            account = Stored(new { PlanCode = "plan", PlanExpires = DateTime.UtcNow.AddMinutes(-1), LicencedDevice = true });
            Assert.True(account.IsExpiredPaidUser);
            Assert.False(account.DeviceIsLicenced);
            // One minute past expiry gives 0, not a negative count.
            Assert.Equal(0, account.DaysUntilExpiry);
        }
    }
}
