using System;
using System.Collections.Generic;
using System.Linq;
using GetText;
using Garleria.WPF;

namespace GUI.Win.ViewModel.Settings
{
    public class DuplicatesSettingsViewModel : ParentViewModel, INavigationProvider
    {
        private static DuplicatesSettingsViewModel _instance;

        public static DuplicatesSettingsViewModel Instance => _instance ?? (_instance = new DuplicatesSettingsViewModel());

        public NavigationItemViewModel NavItemVm { get; }

        public string ExcludedFoldersText
        {
            get => string.Join(Environment.NewLine, SharedDesktop.Settings.Instance.GetExcludedDuplicateFolders());
            // One entry per line. Blank lines and surrounding spaces are dropped before saving.
            set => Save(() => SharedDesktop.Settings.Instance.ExcludedDuplicateFolders = Lines(value));
        }

        public string ExcludedFilesText
        {
            get => string.Join(Environment.NewLine, SharedDesktop.Settings.Instance.GetExcludedDuplicateFiles());
            set => Save(() => SharedDesktop.Settings.Instance.ExcludedDuplicateFiles = Lines(value));
        }

        private DuplicatesSettingsViewModel()
        {
            NavItemVm = new NavigationItemViewModel(nameof(DuplicatesSettingsViewModel), L._i("Duplicate File Search"),
                L._i("Folders and files the duplicate search leaves out"), NavCategory.Tuneup, false, null);
            NavItemVm.View = new LazyUI(() => new View.Settings.DuplicatesSettings { DataContext = this });
            // The stored lists are re-read each time the page is shown.
            NavItemVm.PreNavItemShown = () => OnPropertyChanged(nameof(ExcludedFoldersText), nameof(ExcludedFilesText));
        }

        private static List<string> Lines(string text)
        {
            // Example: " C:\A \r\n\r\nC:\B" gives ["C:\A", "C:\B"]. Null or empty text gives an
            // empty list.
            return (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
        }

        private void Save(Action change)
        {
            change();
            // The save is started without waiting for it. The new value is already in memory.
            SharedDesktop.Settings.SaveInstanceAsync();
        }
    }
}
