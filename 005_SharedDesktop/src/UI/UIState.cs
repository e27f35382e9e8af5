/*
 * Holds per-user UI state as JSON through Loadable, in a fixed file in the app data directory:
 * which prompts were shown and when, cached scan counts, add-on order times and split-test flags.
 * Most members are plain flags, counters or Unix-style timestamps. Several read-only properties
 * derive time windows or totals from them. The static reset methods clear groups of these fields
 * on the shared Instance and start an asynchronous save. The cached scan-item array and the
 * split-test object are guarded by a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SharedDesktop.Model;
using CyleRia.User;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Logging;

namespace SharedDesktop.UI
{
	public class UIState : Loadable<UIState>
	{
		public static string FileName { get; } = fo.gk.FD();

		#region SplitTest

		/// <summary>
		/// The private field is serialized under the key SplitTest while the public property is
		/// ignored, so the JSON holds one object for it.
		/// </summary>
		[JsonProperty("SplitTest")]
		private SplitTestInfo _splitTestInfo = new SplitTestInfo();

		[JsonIgnore]
		public SplitTestInfo SplitTestInfo
		{
			get
			{
				// Recreated when null, as it can be after reading a file that stores null. The
				// lock keeps two threads from each creating a separate object.
				lock (this)
				{
					if (_splitTestInfo == null)
					{
						_splitTestInfo = new SplitTestInfo();
					}
				}

				return _splitTestInfo;
			}
		}

		#endregion

		public bool PaymentConfirmationShownTemporary { get; set; }
		public bool PaymentConfirmationShownPaid { get; set; }

		public bool WelcomeShown { get; set; }

		public int TrialUpgradeLightboxIteration { get; set; }

		#region Cached Scan Results

        public int CacheVersion { get; set; }

		public long CachedAntivirusIssues { get; set; }
		public long CachedAntivirusIssuesMalware { get; set; }
		public long CachedAntivirusIssuesPUAs { get; set; }
		public long CachedAntivirusIssuesCookies { get; set; }

		public double CachedAntivirusSeverity { get; set; }

		public HealthStatus CachedAntivirusHealth { get; set; }

		public long CachedSystemBoostIssues { get; set; }
		public double CachedSystemBoostSeverity { get; set; }
		public int CachedStartupProgramsEnabled { get; set; }
		public long CachedHistoryEntries { get; set; }
		public long CachedCookieEntries { get; set; }

		public HealthStatus CachedSystemBoostHealth { get; set; }

		public long CachedDiskCleanerIssues { get; set; }
		public long CachedDiskCleanerIssuesBytes { get; set; }
		public double CachedDiskCleanerSeverity { get; set; }
		public long CachedJunkFileCount { get; set; }
		public long CachedDuplicateCount { get; set; }
		public HealthStatus CachedDiskCleanerHealth { get; set; }

		public long CachedWebSecurityIssues { get; set; }
		public double CachedWebSecuritySeverity { get; set; }

		public int CachedScanTimestamp { get; set; }

		public bool JunkEncouragementShown { get; set; }
		public bool BrowsersEncouragementShown { get; set; }

		public int JunkEncouragementPaidLastShown { get; set; }
		public int BrowsersEncouragementPaidLastShown { get; set; }

		#endregion

		/// <summary>
		/// Kept as an array and reached only through the locked get and set methods below, which
		/// copy it in and out.
		/// </summary>
		[JsonPropertyAttribute("CachedAvQuickScanItems")]
		private AVCachedResultItem[] _cachedAvQuickScanItems;

		private long _lastSmartScanCompletedUtc;

		[JsonIgnore]
		public bool HasPreviousScanResults
		{
			get { return false; }
		}

		[JsonIgnore]
		public long CachedIssuesAll
		{
			get
			{
				// Sums the four category issue counts, without the antivirus sub-counts or the
				// disk cleaner byte size. Example: 2 antivirus, 5 disk cleaner, 3 system boost and
				// 0 web security give 10.
				return CachedAntivirusIssues + CachedDiskCleanerIssues + CachedSystemBoostIssues + CachedWebSecurityIssues;
			}
		}

		public long OrderPendingTimestampUtc { get; set; }

		public bool OutOfDevicesShown { get; set; }
		public bool EvaluationExpiredShown { get; set; }
		public int LastPostScanNotificationShown { get; set; }
		public int PostScanPopupInterval { get; set; }
		public int PostScanPopupsShownOnSchedule { get; set; }

		public long RenewalsGiftTimestampUtc { get; set; }
        public bool RenewalsNotificationsStarted { get; set; }
        public bool RenewalsNotificationsFinished { get; set; }

        public long ExpiredAccountPopupShown { get; set; }
        public DateTime ExpiredAccountPopupShownUtc
        {
            get { return ExpiredAccountPopupShown.ToDateTime(DateTimeKind.Utc); }
        }

        public long ExpiredEvaluationAccountPopupShown { get; set; }
        public DateTime ExpiredEvaluationAccountPopupShownUtc
        {
            get { return ExpiredEvaluationAccountPopupShown.ToDateTime(DateTimeKind.Utc); }
        }

	    public long AdBlockUpsellShownUtc { get; set; }
	    public long VpnUpsellShownUtc { get; set; }
	    public long PwdVaultUpsellShownUtc { get; set; }
	    public long IdProtectUpsellShownUtc { get; set; }
        public bool PerformedOnExpiryScan { get; set; }
        public long NewFeaturesShownUtc { get; set; }
		public long WhatsNewLightboxShownUtc { get; set; }
        public long DataBreachCheckPromptShownUtc { get; set; }

		public long NotificationsEstimatedPaidUpgradeUtc { get; set; }
		public long AnonymousAccountErrorLastShownUtc { get; set; }
        public long NotificationAddonUpsellShownUtc { get; set; }

	    public long VpnAddonOrderPlacedUtc { get; set; }

	    [JsonIgnore]
	    public bool VpnAddonOrderedWithinLast24Hours
	    {
		    get
		    {
			    // True while the order timestamp is no older than one day before now, in the units
			    // ToUnixTimestamp produces. A value of zero, as set by ResetForDifferentUser,
			    // gives false.
			    return VpnAddonOrderPlacedUtc >= DateTime.UtcNow.AddDays(-1).ToUnixTimestamp();
		    }
	    }

	    public long AdBlockAddonOrderPlacedUtc { get; set; }

	    [JsonIgnore]
	    public bool AdBlockAddonOrderedWithinLast24Hours
	    {
		    get
		    {
			    // Same one-day window as the VPN check, applied to the ad-block order timestamp.
			    return AdBlockAddonOrderPlacedUtc >= DateTime.UtcNow.AddDays(-1).ToUnixTimestamp();
		    }
	    }

		public long PwdVaultAddonOrderPlacedUtc { get; set; }

	    [JsonIgnore]
	    public bool PwdVaultAddonOrderedWithinLast24Hours
	    {
		    get
		    {
			    // Same one-day window, applied to the password vault order timestamp.
			    return PwdVaultAddonOrderPlacedUtc >= DateTime.UtcNow.AddDays(-1).ToUnixTimestamp();
		    }
	    }

	    public long IdProtectAddonOrderPlacedUtc { get; set; }

	    [JsonIgnore]
	    public bool IdProtectAddonOrderedWithinLast24Hours
	    {
		    get
		    {
			    // Same one-day window, applied to the identity protection order timestamp.
			    return IdProtectAddonOrderPlacedUtc >= DateTime.UtcNow.AddDays(-1).ToUnixTimestamp();
		    }
	    }

	    public long ExpiredAddonShownUtc { get; set; }

	    public long EarlyRenewalOfferShownUtc { get; set; }

	    public int LastEvaluationVersionNotificationShown { get; set; }

	    public int LastEvaluationCountdownNotificationDayShown { get; set; }
	    public int EvaluationCountdownNotificationSeriesIndex { get; set; }

        public int LastExpiredTrayNotificationTimestamp { get; set; }
        public int LastTrialOfferUpgradeTimestamp { get; set; }
	    public bool TrialOfferUpgradeShownOnce { get; set; }
	    public bool TrialExpiredUpsellShownOnce { get; set; }


	    /// <summary>
	    /// Helper for the UI not to spam the user with the notification,
	    /// this shows how long has passed since we showed the user the last time the expired evaluation notification.
	    /// </summary>
	    [JsonIgnore]
	    public TimeSpan TimeSinceLastExpiredEvaluationTrayNotification
        {
            get
            {
                // Measured from LastExpiredTrayNotificationTimestamp read as UTC. The span grows
                // as time passes and is negative only if the stamp lies in the future.
                var dtNow = DateTime.UtcNow;
                var dtLast = LastExpiredTrayNotificationTimestamp.ToDateTime(DateTimeKind.Utc);
                return dtNow - dtLast;
            }
        }

	    public bool ShowBannerTrialOffer
	    {
		    get
		    {
			    // Applies only to free-scan trial accounts that have not reverted a trial, and
			    // only once more than three hours have passed since LoginTimestamp. Example: a
			    // login at 10:00 UTC gives false at 12:59 and at exactly 13:00, and true just
			    // after.
			    if (CyleRia.User.Account.Instance.IsFreeScanTrial && !TrialRevertedOnce)
			    {
					return LoginTimestamp.ToDateTime(DateTimeKind.Utc).AddHours(3) < DateTime.UtcNow;
			    }

			    return false;
		    }
	    }

	    public bool AutoTrialUpgraded { get; set; }

        public bool TrialRevertedOnce { get; set; }

        public int LoginTimestamp { get; set; }

        /// <summary>
        /// This and the two rate-us members below are stored under JSON keys that differ from their
        /// property names. Changing a key would lose values saved under the old one.
        /// </summary>
        [JsonProperty("PaidUserRateUsShownUtc")] public long RateUsShownUtc { get; set; }

        /// <summary>
        /// How many times we showed rate us notification to the user without him rating us.
        /// </summary>
        [JsonPropertyAttribute("PaidUserRateUsShowCount")]
        public int RateUsShowCount { get; set; }
        [JsonPropertyAttribute("PaidUserRateUsSent")]
        public bool RateUsSent { get; set; }

        public long PaidUserFriendsFamilyShareShownUtc { get; set; }

        public bool RunAtLeastOneSystemScan { get; set; }

        public long BrowsersLastScannedUtc { get; set; }
        public long JunkLastScannedUtc { get; set; }
        public long DataBreachLastDoneUtc { get; set; }

        /// <summary>
        /// Setter clears FreeUserRealtimeShownForCurrentSmartScan to force show the real-time banner for free accounts on each smart scan.
        /// </summary>
        public long LastSmartScanCompletedUtc
        {
	        get => _lastSmartScanCompletedUtc;
            set
            {
	            _lastSmartScanCompletedUtc = value;
	            FreeUserRealtimeShownForCurrentSmartScan = false;
            }
        }
        public bool FreeUserRealtimeShownForCurrentSmartScan { get; set; }

        public long LastShownNotificationId { get; set; }

        public long LastExpiredTrialDownloadPopupShown { get; set; }

        public bool SuppressKillswitchActivatedWarnings { get; set; }

		#region Methods


		/// <summary>
        /// Returns list of cached AV Quick scan items.
        /// </summary>
        /// <returns>Cached AV Quick items list.</returns>
        public List<AVCachedResultItem> GetCachedAvQuickScanItems()
        {
            // Returns a new list on each call, so callers can change it without touching the
            // cache. With nothing cached the result is an empty list, not null.
            lock (this)
            {
                return _cachedAvQuickScanItems?.ToList() ?? new List<AVCachedResultItem>();
            }
        }

        /// <summary>
        /// Clears currently saved items list and populates it with a new one if one is given.
        /// </summary>
        /// <param name="items">Items to save.</param>
        public void SetCachedAvQuickScanItems(IEnumerable<AVCachedResultItem> items)
        {
            lock (this)
            {
                // Takes an array snapshot of the given items. Passing null clears the cache, which
                // GetCachedAvQuickScanItems then reports as empty.
                _cachedAvQuickScanItems = items != null ? items.ToArray() : null;
            }
        }

		#endregion

		/// <summary>
		/// Clears stored results.
		/// </summary>
		public void ClearCachedScanResults()
		{
			// av
			SetCachedAvQuickScanItems(null);
			CachedAntivirusHealth = HealthStatus.NoResults;
			CachedAntivirusIssues = 0;
			CachedAntivirusIssuesMalware = 0;
			CachedAntivirusIssuesPUAs = 0;
			CachedAntivirusIssuesCookies = 0;
			CachedAntivirusSeverity = 0;

			// disk cleaner
			CachedDiskCleanerHealth = HealthStatus.NoResults;
			CachedDiskCleanerIssues = 0;
			CachedDiskCleanerIssuesBytes = 0;
			CachedDiskCleanerSeverity = 0;
			CachedJunkFileCount = 0;
			CachedDuplicateCount = 0;

			// system boost
			CachedSystemBoostHealth = HealthStatus.NoResults;
			CachedSystemBoostIssues = 0;
			CachedSystemBoostSeverity = 0;
			CachedStartupProgramsEnabled = 0;
			CachedHistoryEntries = 0;
			CachedCookieEntries = 0;


			CachedWebSecurityIssues = 0;
			CachedWebSecuritySeverity = 0;

			CachedScanTimestamp = 0;

			// Saved with SaveInstance, not the SaveInstanceAsync used by the reset methods.
			// CacheVersion, the encouragement flags and their timestamps are not reset here.
			SaveInstance();
		}

		#region State Management

		/// <summary>
		/// Clears seven boolean flags on the shared Instance and starts an asynchronous save. All
		/// timestamps and other fields keep their values.
		/// </summary>
		public static void ResetForLogout()
        {
			var state = Instance;
            state.PerformedOnExpiryScan = false;
			state.OutOfDevicesShown = false;
			state.EvaluationExpiredShown = false;
            state.RenewalsNotificationsStarted = false;
            state.RenewalsNotificationsFinished = false;
            state.TrialOfferUpgradeShownOnce = false;
            state.TrialExpiredUpsellShownOnce = false;
			SaveInstanceAsync();
		}

        /// <summary>
        /// Performs exactly the same reset as ResetForLogout.
        /// </summary>
        public static void ResetForNowPaidAccount()
        {
            ResetForLogout();
        }

		/// <summary>
		/// Clears a different set of fields from ResetForLogout: payment and welcome flags, add-on
		/// order and upsell timestamps, trial, rating and notification state. It then starts an
		/// asynchronous save. The fields ResetForLogout clears are left alone, as are the cached
		/// scan results.
		/// </summary>
		public static void ResetForDifferentUser()
        {
	        var state = Instance;
			state.PaymentConfirmationShownTemporary = false;
			state.PaymentConfirmationShownPaid = false;
			state.WelcomeShown = false;
	        state.VpnAddonOrderPlacedUtc = 0;
	        state.AdBlockAddonOrderPlacedUtc = 0;
	        state.PwdVaultAddonOrderPlacedUtc = 0;
			state.IdProtectAddonOrderPlacedUtc = 0;
	        state.AdBlockUpsellShownUtc = 0;
	        state.VpnUpsellShownUtc = 0;
	        state.PwdVaultUpsellShownUtc = 0;
	        state.IdProtectUpsellShownUtc = 0;
	        state.ExpiredAddonShownUtc = 0;
	        state.EarlyRenewalOfferShownUtc = 0;
			state.AutoTrialUpgraded = false;
	        state.TrialRevertedOnce = false;
	        state.JunkEncouragementShown = false;
	        state.BrowsersEncouragementShown = false;
	        state.LastEvaluationCountdownNotificationDayShown = 0;
			state.EvaluationCountdownNotificationSeriesIndex = 0;
	        state.RateUsShownUtc = 0;
	        state.RateUsShowCount = 0;
	        state.RateUsSent = false;
	        state.RunAtLeastOneSystemScan = false;
	        state.SuppressKillswitchActivatedWarnings = false;
	        state.TrialUpgradeLightboxIteration = 0;
	        state.LastShownNotificationId = 0;
	        SaveInstanceAsync();
        }

        #endregion

		public int LastVpnFreshCredentialFetchTimestamp { get; set; }

        /// <summary>
        /// Both custom steps return the text unchanged, so the stored text is exactly what the base
        /// serializer writes and reads.
        /// </summary>
        protected override string CustomDeserializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        /// <summary>
        /// The state file sits directly in AppInfo.DataDirectory under FileName.
        /// </summary>
        protected override string getLoadPath()
        {
            return System.IO.Path.Combine(AppInfo.DataDirectory, FileName);
        }
    }

	/// <summary>
	/// Split-test switches kept inside UIState. The property initializers supply the defaults,
	/// which stay in effect for any key missing from the saved JSON.
	/// </summary>
	[Serializable]
	public class SplitTestInfo
	{
		[JsonPropertyAttribute("ShowSharingLightbox")]
		public bool ShowSharingLightbox { get; set; } = true;

		[JsonPropertyAttribute("PostSmartScanNotificationCircleColor")]
		public string PostSmartScanNotificationCircleColor { get; set; } = fo.gk.Fd();

		[JsonPropertyAttribute("ShowPostSmartScanLightbox")]
		public bool ShowPostSmartScanLightbox { get; set; }

		[JsonPropertyAttribute("ShowTrialUserRatingLightbox")]
		public bool ShowTrialUserRatingLightbox { get; set; }

		[JsonPropertyAttribute("ShowSmartScanProgressCookieTrayNotification")]
		public bool ShowSmartScanProgressCookieTrayNotification { get; set; } = true;

		[JsonPropertyAttribute("ShowSmartScanProgressMalwareTrayNotification")]
		public bool ShowSmartScanProgressMalwareTrayNotification { get; set; } = true;

		[JsonPropertyAttribute("AutoLaunchBrowserOnClean")]
		public bool AutoLaunchBrowserOnClean { get; set; } = true;
	}
}
