using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace CyleRia.User
{
    /// <summary>
    /// Opt-in serialization: only JsonProperty members reach account.json. The flags below are
    /// recomputed on every read.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Account : Loadable<Account>
    {
        [JsonProperty]
        public string PlanCode { get; set; }

        [JsonProperty]
        public string PlanName { get; set; }

        [JsonProperty]
        public DateTime? PlanExpires { get; set; }

        [JsonProperty]
        public bool PlanIsEvaluation { get; set; }

        [JsonProperty]
        public bool LicencedDevice { get; set; }

        [JsonProperty]
        public bool IsChildAccount { get; set; }

        [JsonProperty]
        public Dictionary<string, DateTime> Addons { get; set; } = new Dictionary<string, DateTime>();

        [JsonProperty]
        public DateTime Installed { get; set; }

        [JsonProperty]
        public int FreeScanGracePeriodHours { get; set; }

        [JsonProperty]
        public int DiscountPercentage { get; set; }

        [JsonProperty]
        public int TestModeDetectionThreshold { get; set; }

        [JsonProperty]
        public bool ApcEnabled { get; set; }

        [JsonProperty]
        public string ApcApiKey { get; set; }

        [JsonProperty]
        public bool ApcUnlimited { get; set; }

        [JsonProperty]
        public bool AucEnabled { get; set; }

        /// <summary>
        /// An empty plan code means a free-scan user with no plan at all.
        /// </summary>
        private bool HasPlan => !string.IsNullOrEmpty(PlanCode);

        /// <summary>
        /// No plan or no expiry date counts as expired. The check uses UTC, so PlanExpires must
        /// hold UTC.
        /// </summary>
        public bool IsExpired => !HasPlan || PlanExpires == null || PlanExpires.Value <= DateTime.UtcNow;

        public bool IsPaid => HasPlan && !PlanIsEvaluation;

        public bool IsEvaluationTrial => HasPlan && PlanIsEvaluation;

        public bool IsFreeScanTrial => !HasPlan;

        public bool IsFreeOrEvaluation => !IsPaid;

        public bool IsPaidAndNotExpired => IsPaid && !IsExpired;

        public bool IsExpiredPaidUser => IsPaid && IsExpired;

        public bool IsExpiredEvaluation => IsEvaluationTrial && IsExpired;

        public bool IsActivePaidOrTrial => HasPlan && !IsExpired;

        public bool DeviceIsLicenced => LicencedDevice && IsActivePaidOrTrial;

        public bool DeviceIsLicencedOrEvaluationActive => DeviceIsLicenced || (IsEvaluationTrial && !IsExpired);

        /// <summary>
        /// Counts whole days left, rounded down and never negative: 36 hours left gives 1, a past
        /// date gives 0.
        /// </summary>
        public int DaysUntilExpiry => PlanExpires == null ? 0 : Math.Max(0, (int)Math.Floor((PlanExpires.Value - DateTime.UtcNow).TotalDays));

        /// <summary>
        /// With 0 grace hours the period ends at install time. Installed is compared with UTC as
        /// well.
        /// </summary>
        public bool FreeScanGracePeriodExpired => Installed.AddHours(FreeScanGracePeriodHours) <= DateTime.UtcNow;

        /// <summary>
        /// Unlike ApcMax and CanUseAuc, this does not need an active plan.
        /// </summary>
        public bool CanUseApc => ApcEnabled;

        public bool ApcMax => ApcUnlimited && IsActivePaidOrTrial;

        public bool CanUseAuc => AucEnabled && IsActivePaidOrTrial;

        public string ApcKey()
        {
            // Returns empty, not null, when APC is off.
            return CanUseApc ? ApcApiKey : string.Empty;
        }

        public bool HasAdBlock => HasAddon(PlanCodes.AdBlock);

        public bool HasAdBlockAndNotExpired => AddonActive(PlanCodes.AdBlock);

        /// <summary>
        /// True only when the add-on was bought and its date has passed.
        /// </summary>
        public bool AdBlockUpsellExpired => HasAdBlock && !HasAdBlockAndNotExpired;

        public bool HasIdProtect => HasAddon(PlanCodes.IdProtect);

        public bool HasIdProtectAndNotExpired => AddonActive(PlanCodes.IdProtect);

        public bool IdProtectUpsellExpired => HasIdProtect && !HasIdProtectAndNotExpired;

        /// <summary>
        /// Unlike HasAdBlock and HasIdProtect, this also checks expiry.
        /// </summary>
        public bool HasPwdVault => AddonActive(PlanCodes.PwdVault);

        private bool HasAddon(string planCode)
        {
            return Addons != null && Addons.ContainsKey(planCode);
        }

        private bool AddonActive(string planCode)
        {
            // An add-on whose date equals the current UTC time already counts as expired.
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
