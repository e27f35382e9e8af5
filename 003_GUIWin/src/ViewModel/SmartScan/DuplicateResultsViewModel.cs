using System.Collections.ObjectModel;
using System.Windows.Input;
using GetText;
using Garleria.WPF;
using GUI.Win.View.SmartScan;
using Garleria.WPF.Util;

namespace GUI.Win.ViewModel.SmartScan
{
    public class DuplicateResultsViewModel : ParentViewModel
    {
        private double _inlineWorkingProgressPercent;
        private InlineView _currentView;
        private ObservableCollection<DataPointInfo> _inlineCompleteDataPoints = new ObservableCollection<DataPointInfo>();

        /// <summary>
        /// Read once, when this object is built, so it reflects the scan that just finished and
        /// does not follow later changes.
        /// </summary>
        public bool HasIssues { get; } = DuplicatesViewModel.Instance.HasScannedAndFoundIssues;

        public ITranslatable ResultsText => DuplicatesViewModel.Instance.ResultsHeaderText;

        public bool IsActioned { get; private set; }

        public double InlineWorkingProgressPercent
        {
            get => _inlineWorkingProgressPercent;
            set => SetField(ref _inlineWorkingProgressPercent, value);
        }

        public InlineView CurrentView
        {
            get => _currentView;
            set
            {
                // Any assignment marks the results as actioned, even one that sets the same view
                // again.
                IsActioned = true;
                SetField(ref _currentView, value);
                // IsActioned has a private setter that does not notify, so its change is raised
                // here by hand.
                OnPropertyChanged(nameof(IsActioned));
            }
        }

        public ObservableCollection<DataPointInfo> InlineCompleteDataPoints
        {
            get => _inlineCompleteDataPoints;
            set => SetField(ref _inlineCompleteDataPoints, value);
        }

        public ICommand ReviewCommand { get; }

        public DuplicateResultsViewModel()
        {
            // The duplicates are chosen on the duplicates page, which then offers the way back.
            ReviewCommand = new RelayCommand(p =>
            {
                var duplicates = DuplicatesViewModel.Instance;
                // Both flags are set before the view switches, so the duplicates page already has
                // them when it appears.
                duplicates.CleaningViaSmartScanResults = true;
                duplicates.ShowSmartScanResultsNavButton = true;
                MainWindowViewModel.Instance.CurrentView = duplicates.NavItemVm;
            });
        }
    }
}
