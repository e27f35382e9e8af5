using System;
using System.Security.Principal;
using CyleRia;
using CyleRia.User;
using GUI.Win.ViewModel;

namespace GUI.Win.Util
{
    public static class UserEnvironment
    {
        /// <summary>
        /// This is null when the current identity has no user SID.
        /// </summary>
        public static string UserSID => WindowsIdentity.GetCurrent().User?.Value;

        public static string UserDesktopPath => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        /// <summary>
        /// Paid, unexpired accounts always pass. Trials are judged by the expired or active flag,
        /// and everyone else by the free flag. A refusal shows the matching paywall and returns
        /// false.
        /// </summary>
        public static bool CanPreformRestrictionCheck(IRestrictedViewModel viewModel)
        {
            var account = Account.Instance;
            if (account.IsPaidAndNotExpired)
                return true;

            if (account.IsEvaluationTrial)
            {
                if (account.IsExpired ? viewModel.AllowedOnExpiredTrial : viewModel.AllowedOnTrial)
                    return true;
                viewModel.ShowTrialUserPaywallLightBox(null);
                return false;
            }

            if (viewModel.AllowedOnFree)
                return true;
            viewModel.ShowFreeUserPaywallLightBox(null);
            return false;
        }

        /// <summary>
        /// An owned addon passes without the restriction check. Otherwise this always returns false
        /// after showing exactly one light box: the restriction paywall, a pending order, an
        /// expired addon, or the upgrade offer, in that order of precedence.
        /// </summary>
        public static bool CanPreformAddonCheck(IAddonViewModel viewModel)
        {
            if (viewModel.HasAddon)
                return true;
            if (viewModel is IRestrictedViewModel restricted && !CanPreformRestrictionCheck(restricted))
                return false;

            if (viewModel.HasOrderedAddonWithin24Hours)
                viewModel.ShowOrderPendingLightbox(null);
            else if (viewModel.HasAddonExpired)
                viewModel.ShowAddonExpiredLightBox(null);
            else
                viewModel.ShowInAppUpgradeLightBox(new Addon { PlanCode = viewModel.AddonPlanCode }, null);
            return false;
        }
    }
}
