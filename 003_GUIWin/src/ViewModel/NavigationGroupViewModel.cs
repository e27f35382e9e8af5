using System.Collections.Generic;
using System.Linq;
using GetText;
using Garleria.WPF;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Heading that groups other navigation items. When hidden, its header and children both drop
    /// out of the main navigation.
    /// </summary>
    public class NavigationGroupViewModel : ParentViewModel
    {
        private bool _isHidden;

        public NavigationItemViewModel NavItemVm { get; }

        public IReadOnlyList<NavigationItemViewModel> Items { get; }

        public ITranslatable NavTitle => NavItemVm.Title;

        public string SearchTerms => NavItemVm.SearchTerms;

        public bool IsHidden
        {
            get => _isHidden;
            set => SetField(ref _isHidden, value);
        }

        public NavigationGroupViewModel(string key, ITranslatable navTitle, NavCategory category, string description, string searchTerms, INavigationProvider[] items)
        {
            NavItemVm = new NavigationItemViewModel(key, navTitle, L._i(description), category, true, null, searchTerms);
            // Children are read once here. A provider's item set later is not picked up.
            Items = items.Select(p => p.NavItemVm).ToList();
        }

        public NavigationGroupViewModel(string key, ITranslatable navTitle, NavCategory category, string searchTerms, string icon, bool isHidden)
        {
            NavItemVm = new NavigationItemViewModel(key, navTitle, null, category, true, icon, searchTerms);
            // This form has no children and no description, and it can start hidden.
            Items = new NavigationItemViewModel[0];
            _isHidden = isHidden;
        }
    }
}
