using System.ComponentModel;

namespace GUI.Win.Model
{
    /// <summary>
    /// Wraps a library quarantine record with a selection flag that a list can bind to.
    /// </summary>
    public class QuarantineItem : INotifyPropertyChanged
    {
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public AviraLib.QuarantineItem Item { get; }

        public bool Selected
        {
            get => _selected;
            set
            {
                // Setting the same value raises no notice.
                if (_selected == value)
                    return;
                _selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
            }
        }

        public QuarantineItem(AviraLib.QuarantineItem item)
        {
            Item = item;
        }
    }
}
