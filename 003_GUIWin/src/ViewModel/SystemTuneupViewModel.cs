/*
 * Builds the "Cleaning & Speed Tune-up" navigation group as a lazily created singleton. The group
 * has the tuneup key and category, a translated title, two plain description strings and five
 * child navigation providers. Reading Instance forces each child's singleton,
 * StartupManagerViewModel included, to be created.
 */
using GetText;
using Utilizr;

namespace GUI.Win.ViewModel
{
    public class SystemTuneupViewModel : IGroupNavigationProvider
    {
        private static SystemTuneupViewModel _instance;

        public static SystemTuneupViewModel Instance
        {
            get { return _instance ?? (_instance = new SystemTuneupViewModel()); }
        }

        //INavigationProvider Interface
        public NavigationGroupViewModel NavGroupVm { get; }

        /// <summary>
        /// The title goes through L._i for translation, while both description strings are passed
        /// as they stand.
        /// </summary>
        private SystemTuneupViewModel()
        {
            NavGroupVm = new NavigationGroupViewModel(ApplicationConstants.KeyTuneup, 
                                L._i("Cleaning & Speed Tune-up"),
                                NavCategory.Tuneup, 
                                "Check for junk files and unnecessary startup programs that can cause your system to perform slower.", 
                                "Clean junk files taking up space and remove unnecessary startup programs to speed up your computer.",
                new INavigationProvider[]
                {
                    JunkCleanerViewModel.Instance,
                    DuplicatesViewModel.Instance,
                    ApplicationsViewModel.Instance,
                    StartupManagerViewModel.Instance,
                    BrowsersViewModel.Instance
                });
        }
    }
}
