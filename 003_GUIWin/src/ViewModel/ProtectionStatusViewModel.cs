using GetText;
using Garleria.WPF;
using GUI.Win.ViewModel.SmartScan;

namespace GUI.Win.ViewModel
{
    public class ProtectionStatusViewModel : ParentViewModel, INavigationProvider
    {
        private static ProtectionStatusViewModel _instance;

        public static ProtectionStatusViewModel Instance => _instance ?? (_instance = new ProtectionStatusViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        private ProtectionStatusViewModel()
        {
            NavItemVm = new NavigationItemViewModel(nameof(ProtectionStatusViewModel), L._i("Smart Scan"),
                L._i("Scan for duplicate files and startup programs in one go."), NavCategory.Security, true, null);
            // The page is created on first show and bound to the shared SmartScanViewModel.
            NavItemVm.View = new LazyUI(() => new View.SmartScan.SmartScanPage { DataContext = SmartScanViewModel.Instance });
        }

        public void SmartScanDismissResultsForIndividualScan()
        {
            SmartScanViewModel.Instance.DismissResults();
        }

        /// <summary>
        /// The parameter is ignored. This only switches to the Smart Scan page.
        /// </summary>
        public void SmartScanViewResults(object parameter = null)
        {
            MainWindowViewModel.Instance.CurrentView = NavItemVm;
        }
    }
}
