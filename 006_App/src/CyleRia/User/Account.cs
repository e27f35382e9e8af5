using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace CyleRia.User
{
    /// <summary>
    /// The account's plan, add-ons and licence state, as the API client stores them in
    /// account.json. With nothing stored (a new install) the account is free: no plan, nothing
    /// paid, licensed or unlocked. Every "is it active" answer compares the stored dates with the
    /// clock when it is read. Dates are UTC.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Account : Loadable<Account>
    {
        /// <summary>
        /// Code of the plan the account holds; empty when it holds none (the free scan trial).
        /// </summary>
        [JsonProperty]
        public string PlanCode { get; set; }

        [JsonProperty]
        public string PlanName { get; set; }

        /// <summary>
        /// When the plan runs out; a plan with no date counts as expired.
        /// </summary>
        [JsonProperty]
        public DateTime? PlanExpires { get; set; }

        /// <summary>
        /// The plan is a time-limited evaluation trial rather than a bought subscription.
        /// </summary>
        [JsonProperty]
        public bool PlanIsEvaluation { get; set; }

        /// <summary>
        /// This device holds one of the plan's device licences.
        /// </summary>
        [JsonProperty]
        public bool LicencedDevice { get; set; }

        /// <summary>
        /// The account is a member of someone else's subscription.
        /// </summary>
        [JsonProperty]
        public bool IsChildAccount { get; set; }

        /// <summary>
        /// Add-ons on the account: plan code (PlanCodes) to the time the add-on runs out.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, DateTime> Addons { get; set; } = new Dictionary<string, DateTime>();

        /// <summary>
        /// When the product was installed for this account; the free scan grace period counts
        /// from here.
        /// </summary>
        [JsonProperty]
        public DateTime Installed { get; set; }

        [JsonProperty]
        public int FreeScanGracePeriodHours { get; set; }

        /// <summary>
        /// Discount offered on an upgrade, in percent.
        /// </summary>
        [JsonProperty]
        public int DiscountPercentage { get; set; }

        /// <summary>
        /// Passed to the antivirus engine as its test-mode detection threshold.
        /// </summary>
        [JsonProperty]
        public int TestModeDetectionThreshold { get; set; }

        /// <summary>
        /// The account may use cloud (APC) scanning, with this key.
        /// </summary>
        [JsonProperty]
        public bool ApcEnabled { get; set; }

        [JsonProperty]
        public string ApcApiKey { get; set; }

        /// <summary>
        /// The plan lifts the limit on cloud (APC) scans.
        /// </summary>
        [JsonProperty]
        public bool ApcUnlimited { get; set; }

        /// <summary>
        /// The plan allows AUC in URL classification.
        /// </summary>
        [JsonProperty]
        public bool AucEnabled { get; set; }

        private bool HasPlan => !string.IsNullOrEmpty(PlanCode);

        /// <summary>
        /// True unless a plan is held and its expiry is still ahead; so also true with no plan.
        /// </summary>
        public bool IsExpired => !HasPlan || PlanExpires == null || PlanExpires.Value <= DateTime.UtcNow;

        /// <summary>
        /// A bought plan is held, expired or not.
        /// </summary>
        public bool IsPaid => HasPlan && !PlanIsEvaluation;

        /// <summary>
        /// An evaluation trial is held, expired or not.
        /// </summary>
        public bool IsEvaluationTrial => HasPlan && PlanIsEvaluation;

        /// <summary>
        /// No plan is held: the free tier.
        /// </summary>
        public bool IsFreeScanTrial => !HasPlan;

        public bool IsFreeOrEvaluation => !IsPaid;

        public bool IsPaidAndNotExpired => IsPaid && !IsExpired;

        public bool IsExpiredPaidUser => IsPaid && IsExpired;

        public bool IsExpiredEvaluation => IsEvaluationTrial && IsExpired;

        public bool IsActivePaidOrTrial => HasPlan && !IsExpired;

        /// <summary>
        /// The device licence counts only while the plan that gave it is active.
        /// </summary>
        public bool DeviceIsLicenced => LicencedDevice && IsActivePaidOrTrial;

        public bool DeviceIsLicencedOrEvaluationActive => DeviceIsLicenced || (IsEvaluationTrial && !IsExpired);

        /// <summary>
        /// Whole days left on the plan; 0 on its last day, when expired or with no plan.
        /// </summary>
        public int DaysUntilExpiry => PlanExpires == null ? 0 : Math.Max(0, (int)Math.Floor((PlanExpires.Value - DateTime.UtcNow).TotalDays));

        public bool FreeScanGracePeriodExpired => Installed.AddHours(FreeScanGracePeriodHours) <= DateTime.UtcNow;

        public bool CanUseApc => ApcEnabled;

        /// <summary>
        /// Unlimited cloud scans, while an active plan allows them.
        /// </summary>
        public bool ApcMax => ApcUnlimited && IsActivePaidOrTrial;

        public bool CanUseAuc => AucEnabled && IsActivePaidOrTrial;

        /// <summary>
        /// The cloud scanning key; empty when the account may not use cloud scanning.
        /// </summary>
        public string ApcKey()
        {
            return CanUseApc ? ApcApiKey : string.Empty;
        }

        /// <summary>
        /// The add-on is on the account, expired or not.
        /// </summary>
        public bool HasAdBlock => HasAddon(PlanCodes.AdBlock);

        public bool HasAdBlockAndNotExpired => AddonActive(PlanCodes.AdBlock);

        /// <summary>
        /// The add-on was held and has run out.
        /// </summary>
        public bool AdBlockUpsellExpired => HasAdBlock && !HasAdBlockAndNotExpired;

        public bool HasIdProtect => HasAddon(PlanCodes.IdProtect);

        public bool HasIdProtectAndNotExpired => AddonActive(PlanCodes.IdProtect);

        public bool IdProtectUpsellExpired => HasIdProtect && !HasIdProtectAndNotExpired;

        /// <summary>
        /// The password vault add-on is held and not expired.
        /// </summary>
        public bool HasPwdVault => AddonActive(PlanCodes.PwdVault);

        private bool HasAddon(string planCode)
        {
            return Addons != null && Addons.ContainsKey(planCode);
        }

        private bool AddonActive(string planCode)
        {
            return HasAddon(planCode) && Addons[planCode] > DateTime.UtcNow;
        }

        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "account.json");
        }
    }
}
