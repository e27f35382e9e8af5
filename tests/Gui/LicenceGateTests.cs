using System;
using System.IO;
using CyleRia;
using CyleRia.User;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using Newtonsoft.Json;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Gui
{
    public class LicenceGateTests
    {
        public LicenceGateTests() => TestEnvironment.Use();

        /// <summary>
        /// Records which paywall was shown; all Allowed flags default to false.
        /// </summary>
        private class Module : IRestrictedViewModel
        {
            public bool AllowedOnFree { get; set; }
            public bool AllowedOnTrial { get; set; }
            public bool AllowedOnExpiredTrial { get; set; }
            public string PaywallShown;

            public void ShowFreeUserPaywallLightBox(Action closedCallback) => PaywallShown = "free";
            public void ShowTrialUserPaywallLightBox(Action closedCallback) => PaywallShown = "trial";
        }

        /// <summary>
        /// Records which add-on lightbox was shown, apart from the paywall.
        /// </summary>
        private class AddonModule : Module, IAddonViewModel
        {
            public string AddonPlanCode => "addon";
            public bool HasAddon { get; set; }
            public bool HasAddonExpired { get; set; }
            public bool HasOrderedAddonWithin24Hours { get; set; }
            public SS_URL_ORIGIN InAppPurchaseTrackingBought => SS_URL_ORIGIN.NA;
            public SS_URL_ORIGIN InAppPurchaseTrackingFailed => SS_URL_ORIGIN.NA;
            public SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing => SS_URL_ORIGIN.NA;
            public string Shown;

            public void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback) => Shown = "buy " + addon.PlanCode;
            public void ShowPremiumFeatureUpgradeLightBox(Action closedCallback) => Shown = "premium";
            public void ShowAddonExpiredLightBox(Action closedCallback) => Shown = "expired";
            public void SetAddonOrderedTimestamp() { }
            public void ShowOrderPendingLightbox(Action closedCallback) => Shown = "pending";
        }

        private static void Account(object account)
        {
            File.WriteAllText(Path.Combine(AppInfo.DataDirectory, "account.json"), JsonConvert.SerializeObject(account));
            // Fully qualified because this helper's own name hides the Account type.
            CyleRia.User.Account.ReloadInstance();
        }

        [Fact]
        public void OnlyAnUnexpiredPaidPlanPassesAModuleThatAllowsNoOtherAccount()
        {
            var module = new Module();

            Account(new { });
            // With no Allowed flag set, a free account gets the free paywall.
            Assert.False(UserEnvironment.CanPreformRestrictionCheck(module));
            Assert.Equal("free", module.PaywallShown);

            // An expired paid plan is treated as free and gets the free paywall, not a trial one.
            Account(new { PlanCode = "plan", PlanExpires = DateTime.UtcNow.AddMinutes(-1) });
            // PaywallShown is reset before each step so every assert sees only that step's call.
            module.PaywallShown = null;
            Assert.False(UserEnvironment.CanPreformRestrictionCheck(module));
            Assert.Equal("free", module.PaywallShown);

            Account(new { PlanCode = "plan", PlanIsEvaluation = true, PlanExpires = DateTime.UtcNow.AddDays(3) });
            module.PaywallShown = null;
            Assert.False(UserEnvironment.CanPreformRestrictionCheck(module));
            Assert.Equal("trial", module.PaywallShown);

            // Only an unexpired paid plan passes, and it shows no paywall.
            Account(new { PlanCode = "plan", PlanExpires = DateTime.UtcNow.AddDays(3) });
            module.PaywallShown = null;
            Assert.True(UserEnvironment.CanPreformRestrictionCheck(module));
            Assert.Null(module.PaywallShown);
        }

        [Fact]
        public void ATrialIsHeldToTheModulesTrialOrExpiredTrialRule()
        {
            var module = new Module { AllowedOnTrial = true };

            Account(new { PlanCode = "plan", PlanIsEvaluation = true, PlanExpires = DateTime.UtcNow.AddDays(3) });
            // AllowedOnTrial lets an active trial through.
            Assert.True(UserEnvironment.CanPreformRestrictionCheck(module));

            Account(new { PlanCode = "plan", PlanIsEvaluation = true, PlanExpires = DateTime.UtcNow.AddMinutes(-1) });
            // An expired trial fails and gets the trial paywall unless AllowedOnExpiredTrial is
            // also set.
            Assert.False(UserEnvironment.CanPreformRestrictionCheck(module));
            Assert.Equal("trial", module.PaywallShown);

            module.AllowedOnExpiredTrial = true;
            Assert.True(UserEnvironment.CanPreformRestrictionCheck(module));
        }

        [Fact]
        public void AnAddonIsOfferedOnlyToAPaidAccountThatLacksIt()
        {
            var module = new AddonModule();
            Account(new { });
            // A free account gets the free paywall, not an add-on offer.
            Assert.False(UserEnvironment.CanPreformAddonCheck(module));
            Assert.Equal("free", module.PaywallShown);
            Assert.Null(module.Shown);

            Account(new { PlanCode = "plan", PlanExpires = DateTime.UtcNow.AddDays(3) });
            Assert.False(UserEnvironment.CanPreformAddonCheck(module));
            // A paid account without the add-on is offered it by AddonPlanCode.
            Assert.Equal("buy addon", module.Shown);

            module.HasAddonExpired = true;
            // An expired add-on shows the expired box instead of the offer.
            Assert.False(UserEnvironment.CanPreformAddonCheck(module));
            Assert.Equal("expired", module.Shown);

            module.HasOrderedAddonWithin24Hours = true;
            // A recent order takes precedence over the expired box and shows the pending one.
            Assert.False(UserEnvironment.CanPreformAddonCheck(module));
            Assert.Equal("pending", module.Shown);

            module.Shown = null;
            module.HasAddon = true;
            // HasAddon passes even though the expired and ordered flags are still set, so owning
            // the add-on takes precedence over both.
            Assert.True(UserEnvironment.CanPreformAddonCheck(module));
            Assert.Null(module.Shown);
        }
    }
}
