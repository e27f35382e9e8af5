/*
 * Drives a navigation entry and its page of translated texts, whose button opens a website page
 * chosen by account tier. A single lazily created instance builds the nav group and assigns it a
 * view that is only built on first use. Account saves, account-type changes and app readiness all
 * run one update, which hides the entry for child accounts and swaps the button label. Locale
 * changes re-raise property notifications so bindings re-read their translations.
 */
using System.Windows;
using System.Windows.Input;
using Branding.Desktop;
using Engine.Win;
using GetText;
using GetText.Context;
using GUI.Win.View;
using GUI.Win.Util;
using GUI.Win.ViewModel;
using SharedDesktop;
using SharedDesktop.Website;
using CyleRia.User;
using Utilizr;
using Garleria.WPF;
using Garleria.WPF.Util;

namespace GUI.Win.ViewModel
{
    public class FriendsAndFamilyViewModel : ParentViewModel, IGroupNavigationProvider
    {
        private static FriendsAndFamilyViewModel _instance;

        /// <summary>
        /// Created on first access; the constructor subscribes to app-wide events, so those
        /// publishers keep this instance alive.
        /// </summary>
        public static FriendsAndFamilyViewModel Instance => _instance ?? (_instance = new FriendsAndFamilyViewModel());

        public NavigationGroupViewModel NavGroupVm { get; }

        public ITranslatable Title { get; }

        private ITranslatable _buttonText;
        public ITranslatable ButtonText
        {
            get { return _buttonText; }
            set
            {
                // Equal labels raise no notification, so repeated updates with the same tier leave
                // bindings untouched.
                if (Equals(_buttonText, value))
                    return;
                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public ITranslatable Text1 { get; }

        public ITranslatable Text2 { get; }

        public ITranslatable Text3 { get; }

        /// <summary>
        /// Read live from the account; the AccountTypeChanged handler raises its change
        /// notification.
        /// </summary>
        public bool IsPaid => Loadable<Account>.Instance.IsPaid;

        public ICommand ButtonCommand { get; }

        readonly LazyUI _guiMain;

        private FriendsAndFamilyViewModel()
        {
            // The view is built with this view model as its data context.
            _guiMain = new LazyUI(() => new View.FriendsAndFamily { DataContext = this });

            NavGroupVm = new NavigationGroupViewModel(NavigationStrings.FriendsAndFamily, L._i(NavigationStrings.FriendsAndFamily),
                NavCategory.Security, "{SHIELDCMD}/shieldtool ffss", GuiMain.normal_onn, false);
            NavGroupVm.NavItemVm.View = _guiMain;

            Title = L._i(ProductHomeStrings.FriendsAndFamilyTitle);

            // Arguments are passed as delegates, so the brand name is read when the text is
            // translated.
            Text1 = L._i(ProductHomeStrings.FriendsAndFamilyText1, () => L.args(Loadable<Config>.Instance.BrandDisplayName));
            Text2 = L._i(ProductHomeStrings.FriendsAndFamilyText2);
            Text3 = L._i(ProductHomeStrings.FriendsAndFamilyText3, () => L.args(Text.BrandDisplayNameEdition.Translation));

            ButtonCommand = new RelayCommand(GoToWebsite);
            Loadable<Account>.Instance.Saved += (s, e) => UpdateHiddenState();
            SSApp.AppState.AccountTypeChanged += (s, e) =>
                {
                    OnPropertyChanged(nameof(IsPaid));
                    UpdateHiddenState();
                };

            MainWindowViewModel.AppReady += (s, e) => UpdateHiddenState();
            // Sets the hidden state and the first ButtonText, which is null until this runs.
            UpdateHiddenState();

            L.LocaleChanged += (s, e) => OnPropertyChanged(new[]
            {
                nameof(IsPaid), nameof(NavGroupVm.IsHidden),
                nameof(NavGroupVm.SearchTerms), nameof(NavGroupVm.NavTitle), nameof(ButtonText)
            });
        }

        private void UpdateHiddenState()
        {
            // Runs on the UI dispatcher, so updates from event handlers reach bound properties on
            // that thread.
            SafeInvoker.SafeInvoke(Application.Current.Dispatcher, () =>
            {
                NavGroupVm.IsHidden = Loadable<Account>.Instance.IsChildAccount;
                ButtonText = IsPaid ? L._i(HomeStrings.UpgradeMax) : L._i(priv.Strings.menu_name_go_premium);
                // Text3 is re-announced so the current brand edition translation in its argument
                // is re-read.
                OnPropertyChanged(nameof(Text3));
            });
        }

        private void GoToWebsite(object paramter = null)
        {
            // Paid accounts go to the max_parent page; all others go to premium.
            SS_URL url = IsPaid ? SS_URL.max_parent : SS_URL.premium;
            SSApp.AppState.WebsiteLinks.LoginToWebsite(url, CyleRia.SS_URL_ORIGIN.NA);
        }
    }
}
