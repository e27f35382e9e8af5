using System.ComponentModel;
using GetText;

namespace GUI.Win.Model
{
    /// <summary>
    /// Pairs a sort order with its display label and can tell bindings to refresh that label.
    /// </summary>
    public class DuplicatesSortOrderWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DuplicatesSortOrder Order { get; }

        public ITranslatable Text
        {
            get
            {
                switch (Order)
                {
                    case DuplicatesSortOrder.SizeAscending: return L._i("Size (smallest first)");
                    case DuplicatesSortOrder.ModifiedDescending: return L._i("Last modified (newest first)");
                    case DuplicatesSortOrder.ModifiedAscending: return L._i("Last modified (oldest first)");
                    case DuplicatesSortOrder.FileType: return L._i("File type");
                    // SizeDescending and any value outside the enum both get this label.
                    default: return L._i("Size (largest first)");
                }
            }
        }

        public DuplicatesSortOrderWrapper(DuplicatesSortOrder order)
        {
            Order = order;
        }

        /// <summary>
        /// Text is looked up on every get, so this notice is enough for bindings to show the new
        /// language.
        /// </summary>
        public void InvalidateLocale()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        }
    }
}
