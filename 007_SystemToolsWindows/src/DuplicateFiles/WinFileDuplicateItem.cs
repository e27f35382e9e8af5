using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SystemToolsWindows.DuplicateFiles
{
    /// <summary>
    /// Size and timestamps are read once from the FileInfo; later changes on disk are not
    /// reflected.
    /// </summary>
    [DebuggerDisplay("{" + nameof(FilePath) + "}")]
    public class WinFileDuplicateItem : IFileDuplicateItem, IFileDuplicateListViewItem, INotifyPropertyChanged
    {
        private bool _isDeletePending;

        public event PropertyChangedEventHandler PropertyChanged;

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);

        public string FileExtension => Path.GetExtension(FilePath);

        public long Size { get; }

        public DateTime CreatedTimestampUtc { get; }

        public DateTime ModifiedTimestampUtc { get; }

        public WinFileDuplicateGroup OwnerGroup { get; set; }

        public bool IsDeletePending
        {
            get => _isDeletePending;
            set
            {
                // Setting the same value raises no change event.
                if (_isDeletePending == value)
                    return;
                _isDeletePending = value;
                OnPropertyChanged(nameof(IsDeletePending));
            }
        }

        /// <summary>
        /// False until the item joins a group. Changing a sibling raises no change for this
        /// property.
        /// </summary>
        public bool WarnAllCopiesPendingDelete => OwnerGroup != null && OwnerGroup.AllItems.All(p => p.IsDeletePending);

        /// <summary>
        /// Reading file.Length throws if the file is gone, so an item can only be made from an
        /// existing file.
        /// </summary>
        public WinFileDuplicateItem(FileInfo file)
        {
            FilePath = file.FullName;
            Size = file.Length;
            CreatedTimestampUtc = file.CreationTimeUtc;
            ModifiedTimestampUtc = file.LastWriteTimeUtc;
        }

        public void InvalidateLocale()
        {
            // An empty name tells the view that every value may have changed.
            OnPropertyChanged(string.Empty);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
