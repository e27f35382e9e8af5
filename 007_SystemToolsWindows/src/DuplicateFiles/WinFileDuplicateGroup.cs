using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Files of equal content, shown as one row that can be expanded to list them.
    /// </summary>
    public class WinFileDuplicateGroup : IFileDuplicateGroup, IFileDuplicateListViewItem, INotifyPropertyChanged
    {
        private readonly List<WinFileDuplicateItem> _items;
        private bool _isGroupToggled;
        private bool _filterMatch = true;

        /// <summary>
        /// Raised by <see cref="ToggleGroup"/>, when the user expands or collapses the row; not
        /// when <see cref="IsGroupToggled"/> is set in code.
        /// </summary>
        public event EventHandler GroupToggled;

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<IFileDuplicateItem> AllItems => _items;

        public int AllItemsCount => _items.Count;

        /// <summary>
        /// The copy created first.
        /// </summary>
        public IFileDuplicateItem OriginalItem => _items.OrderBy(p => p.CreatedTimestampUtc).First();

        /// <summary>
        /// The copy created last.
        /// </summary>
        public IFileDuplicateItem LatestItem => _items.OrderByDescending(p => p.CreatedTimestampUtc).First();

        public IFileDuplicateItem OldestModifiedItem => _items.OrderBy(p => p.ModifiedTimestampUtc).First();

        public IFileDuplicateItem LastModifiedItem => _items.OrderByDescending(p => p.ModifiedTimestampUtc).First();

        /// <summary>
        /// True while the row is expanded.
        /// </summary>
        public bool IsGroupToggled
        {
            get => _isGroupToggled;
            set
            {
                if (_isGroupToggled == value)
                    return;
                _isGroupToggled = value;
                OnPropertyChanged(nameof(IsGroupToggled));
            }
        }

        /// <summary>
        /// True while the group passes the list's current filter.
        /// </summary>
        public bool FilterMatch
        {
            get => _filterMatch;
            set
            {
                if (_filterMatch == value)
                    return;
                _filterMatch = value;
                OnPropertyChanged(nameof(FilterMatch));
            }
        }

        /// <summary>
        /// The items keep their order, which is the order of their paths.
        /// </summary>
        public WinFileDuplicateGroup(IEnumerable<WinFileDuplicateItem> items)
        {
            _items = items.OrderBy(p => p.FilePath, StringComparer.OrdinalIgnoreCase).ToList();
            foreach (var item in _items)
                item.OwnerGroup = this;
        }

        /// <summary>
        /// Expands or collapses the row, for the view.
        /// </summary>
        public void ToggleGroup()
        {
            IsGroupToggled = !IsGroupToggled;
            GroupToggled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Chooses every copy but <paramref name="keep"/> for deletion.
        /// </summary>
        public void SelectAllForDelete(IFileDuplicateItem keep)
        {
            foreach (var item in _items)
                item.IsDeletePending = item != keep;
        }

        public void UnselectAll()
        {
            foreach (var item in _items)
                item.IsDeletePending = false;
        }

        public void InvalidateLocale()
        {
            OnPropertyChanged(string.Empty);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
