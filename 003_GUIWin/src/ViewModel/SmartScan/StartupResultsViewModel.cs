using System.Collections.ObjectModel;
using System.Windows.Input;
using Garleria.WPF;
using GUI.Win.View.SmartScan;
using GUI.Win.Model;

namespace GUI.Win.ViewModel.SmartScan
{
    public class StartupResultsViewModel : ParentViewModel
    {
        private InlineView _currentView;

        /// <summary>
        /// Read once, when this object is built.
        /// </summary>
        public bool HasIssues { get; } = StartupManagerViewModel.Instance.HasScannedAndFoundIssues;

        public ObservableCollection<StartupProgramWrapper> Items => StartupManagerViewModel.Instance.RawResults;

        public InlineView CurrentView
        {
            get => _currentView;
            set => SetField(ref _currentView, value);
        }

        public ICommand ToggleCommand { get; }

        public StartupResultsViewModel()
        {
            ToggleCommand = new RelayCommand(p =>
            {
                // Any parameter that is not a startup item is ignored.
                if (!(p is StartupProgramWrapper item))
                    return;
                var startup = StartupManagerViewModel.Instance;
                // Set before the state change starts, so it is already in place when the change
                // and its callback run.
                startup.CleaningViaSmartScanResults = true;
                startup.ChangeState(item.StartupProgram, null, success =>
                {
                    // The nag appears only after a successful change.
                    if (success)
                        startup.ShowFreeOrTrialEditionNag(item.StartupProgram);
                });
            });
        }
    }
}
