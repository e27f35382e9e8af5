using System;
using System.Windows.Input;
using CyleRia;
using GetText;
using Garleria.WPF;
using SharedDesktop.UI;
using SharedDesktop.Website;
using Utilizr.Conversion;
using static Engine.Win.SSApp;

namespace GUI.Win.ViewModel
{
    public class DataBreachViewModel : ParentViewModel, INavigationProvider
    {
        private static DataBreachViewModel _instance;

        public static DataBreachViewModel Instance => _instance ?? (_instance = new DataBreachViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        public ICommand CheckCommand { get; }

        private DataBreachViewModel()
        {
            NavItemVm = new NavigationItemViewModel(nameof(DataBreachViewModel), L._i("Data Breach Checker"),
                L._i("Find out whether your accounts were part of a data breach."), NavCategory.Security, false, null);
            NavItemVm.View = new LazyUI(() => new View.DataBreach { DataContext = this });
            // The check time is recorded and saved before the site opens, so it is stored even if
            // the login fails.
            CheckCommand = new RelayCommand(p =>
            {
                // This is stored as a Unix timestamp taken in UTC.
                UIState.Instance.DataBreachLastDoneUtc = DateTime.UtcNow.ToUnixTimestamp();
                UIState.SaveInstanceAsync();
                AppState.WebsiteLinks.LoginToWebsiteAsync(SS_URL.DATA_BREACH_RESULTS, SS_URL_ORIGIN.NA, SS_URL_ACTION.NONE);
            });
        }
    }
}
