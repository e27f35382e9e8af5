using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SystemToolsWindows.DuplicateFiles
{
    public class WinFileDuplicateGroup : IFileDuplicateGroup, IFileDuplicateListViewItem, INotifyPropertyChanged
    {
        private readonly List<WinFileDuplicateItem> _items;
        private bool _isGroupToggled;
        private bool _filterMatch = true;

        public event EventHandler GroupToggled;

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<IFileDuplicateItem> AllItems => _items;

        public int AllItemsCount => _items.Count;

        /// <summary>
        /// Earliest created copy. Ties keep path order because OrderBy is stable. First throws on
        /// an empty group, but Scan only builds groups of two or more.
        /// </summary>
        public IFileDuplicateItem OriginalItem => _items.OrderBy(p => p.CreatedTimestampUtc).First();

        public IFileDuplicateItem LatestItem => _items.OrderByDescending(p => p.CreatedTimestampUtc).First();

        public IFileDuplicateItem OldestModifiedItem => _items.OrderBy(p => p.ModifiedTimestampUtc).First();

        public IFileDuplicateItem LastModifiedItem => _items.OrderByDescending(p => p.ModifiedTimestampUtc).First();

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

        public WinFileDuplicateGroup(IEnumerable<WinFileDuplicateItem> items)
        {
            // Sorted by path, ignoring case, so AllItems and timestamp ties always come in the
            // same order.
            _items = items.OrderBy(p => p.FilePath, StringComparer.OrdinalIgnoreCase).ToList();
            // The back link lets each item check its siblings for WarnAllCopiesPendingDelete.
            foreach (var item in _items)
                item.OwnerGroup = this;
        }

        public void ToggleGroup()
        {
            IsGroupToggled = !IsGroupToggled;
            // Raised on every call, after the property change, so listeners see the new value.
            GroupToggled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Compares by reference: a keep that is not in this group leaves every item marked for
        /// delete.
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
            // An empty property name tells bindings that every value may have changed.
            OnPropertyChanged(string.Empty);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
