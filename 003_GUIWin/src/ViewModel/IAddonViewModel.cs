using System;
using CyleRia;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Implemented by pages sold as an addon. CanPreformAddonCheck reads the flags in the order
    /// owned, pending order, expired.
    /// </summary>
    public interface IAddonViewModel
    {
        string AddonPlanCode { get; }
        bool HasAddon { get; }
        bool HasAddonExpired { get; }
        bool HasOrderedAddonWithin24Hours { get; }
        SS_URL_ORIGIN InAppPurchaseTrackingBought { get; }
        SS_URL_ORIGIN InAppPurchaseTrackingFailed { get; }
        SS_URL_ORIGIN InAppPurchaseTrackingStillProcessing { get; }

        void ShowInAppUpgradeLightBox(Addon addon, Action closedCallback);
        void ShowPremiumFeatureUpgradeLightBox(Action closedCallback);
        void ShowAddonExpiredLightBox(Action closedCallback);
        void SetAddonOrderedTimestamp();
        void ShowOrderPendingLightbox(Action closedCallback);
    }
}
