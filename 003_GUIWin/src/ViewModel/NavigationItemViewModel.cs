using System;
using GetText;
using Garleria.WPF;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// One entry in the main navigation. Its page content is built lazily through View.
    /// </summary>
    public class NavigationItemViewModel : ParentViewModel
    {
        private LazyUI _view;
        private bool _showAddonPadlock;
        private ITranslatable _addonPadlockTooltip;

        public string Key { get; }
        public ITranslatable Title { get; }
        public ITranslatable Description { get; }
        public NavCategory Category { get; }
        public bool IsTopLevel { get; }
        public string Icon { get; }
        public string SearchTerms { get; }

        /// <summary>
        /// Invoked by MainWindowViewModel.CurrentView around a page switch, before the new page
        /// becomes current.
        /// </summary>
        public Action PreNavItemShown { get; set; }
        public Action PreNavItemUnshown { get; set; }

        public LazyUI View
        {
            get => _view;
            set => SetField(ref _view, value);
        }

        public bool ShowAddonPadlock
        {
            get => _showAddonPadlock;
            set => SetField(ref _showAddonPadlock, value);
        }

        public ITranslatable AddonPadlockTooltip
        {
            get => _addonPadlockTooltip;
            set => SetField(ref _addonPadlockTooltip, value);
        }

        public NavigationItemViewModel(string key, ITranslatable title, ITranslatable description, NavCategory category, bool isTopLevel, string icon, string searchTerms = null)
        {
            Key = key;
            Title = title;
            Description = description;
            Category = category;
            IsTopLevel = isTopLevel;
            Icon = icon;
            SearchTerms = searchTerms;

            // Translated texts are re-announced on every locale change. The static event keeps a
            // reference to each item for the life of the process.
            L.LocaleChanged += (s, e) => OnPropertyChanged(nameof(Title), nameof(Description), nameof(AddonPadlockTooltip));
        }
    }
}
