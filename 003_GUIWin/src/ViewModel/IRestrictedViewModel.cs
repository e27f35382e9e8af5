using System;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// A module whose actions the licence gate (UserEnvironment.CanPreformRestrictionCheck)
    /// allows or not, and the paywalls it shows when not.
    /// </summary>
    public interface IRestrictedViewModel
    {
        bool AllowedOnFree { get; }
        bool AllowedOnTrial { get; }
        bool AllowedOnExpiredTrial { get; }

        void ShowFreeUserPaywallLightBox(Action closedCallback);
        void ShowTrialUserPaywallLightBox(Action closedCallback);
    }
}
