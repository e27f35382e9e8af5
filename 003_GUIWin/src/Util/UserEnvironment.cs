using System;
using System.Security.Principal;
using CyleRia.User;
using GUI.Win.ViewModel;

namespace GUI.Win.Util
{
    public static class UserEnvironment
    {
        public static string UserSID => WindowsIdentity.GetCurrent().User?.Value;

        public static string UserDesktopPath => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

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
    }
}
