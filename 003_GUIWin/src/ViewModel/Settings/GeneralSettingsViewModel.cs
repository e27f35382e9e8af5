using System.Collections.Generic;
using GetText;
using Garleria.WPF;
using GUI.Win.Notifications.LightBox.App;
using SharedDesktop;

namespace GUI.Win.ViewModel.Settings
{
    public class GeneralSettingsViewModel : ParentViewModel, INavigationProvider
    {
        private static GeneralSettingsViewModel _instance;
        public static GeneralSettingsViewModel Instance => _instance ?? (_instance = new GeneralSettingsViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        /// <summary>
        /// The closing choices, each paired with its translated label.
        /// </summary>
        public List<ConfirmDefaulsActionsWrapper> ClosingActions { get; }

        public bool EnableSilentMode
        {
            get => SharedDesktop.Settings.Instance.EnableSilentMode;
            set => Save(() => SharedDesktop.Settings.Instance.EnableSilentMode = value);
        }

        public ClientWindowClosingAction ClientWindowClosingBehaviour
        {
            get => SharedDesktop.Settings.Instance.ClientWindowClosingBehaviour;
            set => Save(() => SharedDesktop.Settings.Instance.ClientWindowClosingBehaviour = value);
        }

        public bool ClientWindowClosingDoNotShowAgain
        {
            get => SharedDesktop.Settings.Instance.ClientWindowClosingDoNotShowAgain;
            set => Save(() => SharedDesktop.Settings.Instance.ClientWindowClosingDoNotShowAgain = value);
        }

        private GeneralSettingsViewModel()
        {
            NavItemVm = new NavigationItemViewModel(nameof(GeneralSettingsViewModel), L._i("Settings"), L._i("General settings"), NavCategory.Security, false, null);
            NavItemVm.View = new LazyUI(() => new View.Settings.GeneralSettings { DataContext = this });
            // The stored values are re-read each time the page is shown.
            NavItemVm.PreNavItemShown = () => OnPropertyChanged(nameof(EnableSilentMode), nameof(ClientWindowClosingBehaviour), nameof(ClientWindowClosingDoNotShowAgain));

            ClosingActions = new List<ConfirmDefaulsActionsWrapper>
            {
                new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Hide, L._i("Hide to the notification area")),
                new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Exit, L._i("Exit {0}", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName)))
            };
            // Labels are refreshed on locale change. The Exit label carries the brand display
            // name.
            L.LocaleChanged += (s, e) => ClosingActions.ForEach(p => p.InvalidateLocale());
        }

        private void Save(System.Action change)
        {
            change();
            SharedDesktop.Settings.SaveInstanceAsync();
            // After any save, all three properties are re-announced so bindings read back the
            // stored values.
            OnPropertyChanged(nameof(EnableSilentMode), nameof(ClientWindowClosingBehaviour), nameof(ClientWindowClosingDoNotShowAgain));
        }
    }
}
