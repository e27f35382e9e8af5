using System;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// These flags are read by CanPreformRestrictionCheck for each account state.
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
