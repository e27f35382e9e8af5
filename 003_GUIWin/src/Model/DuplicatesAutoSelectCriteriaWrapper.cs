using System.ComponentModel;
using GetText;

namespace GUI.Win.Model
{
    /// <summary>
    /// Pairs a criterion with its display label and can tell bindings to refresh that label.
    /// </summary>
    public class DuplicatesAutoSelectCriteriaWrapper : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DuplicatesAutoSelectCriteria Criteria { get; }

        public ITranslatable Text
        {
            get
            {
                switch (Criteria)
                {
                    case DuplicatesAutoSelectCriteria.NewestCreated: return L._i("Newest created");
                    case DuplicatesAutoSelectCriteria.NewestModified: return L._i("Newest modified");
                    case DuplicatesAutoSelectCriteria.OldestModified: return L._i("Oldest modified");
                    // OldestCreated and any value outside the enum both get this label.
                    default: return L._i("Oldest created");
                }
            }
        }

        public DuplicatesAutoSelectCriteriaWrapper(DuplicatesAutoSelectCriteria criteria)
        {
            Criteria = criteria;
        }

        /// <summary>
        /// Text is looked up on every get, so after a locale switch this notice alone makes
        /// bindings show the new language.
        /// </summary>
        public void InvalidateLocale()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        }
    }
}
