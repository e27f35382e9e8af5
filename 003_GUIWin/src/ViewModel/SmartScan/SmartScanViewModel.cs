using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Garleria.WPF;
using Utilizr.Async;
using Utilizr.Logging;

namespace GUI.Win.ViewModel.SmartScan
{
    public class SmartScanViewModel : ParentViewModel
    {
        private static SmartScanViewModel _instance;
        private bool _isScanning;
        private bool _hasScanned;
        private SmartScanResultsViewModel _resultsViewModel;

        public static SmartScanViewModel Instance => _instance ?? (_instance = new SmartScanViewModel());

        public bool IsScanning
        {
            get => _isScanning;
            private set => SetField(ref _isScanning, value);
        }

        public bool HasScanned
        {
            get => _hasScanned;
            private set => SetField(ref _hasScanned, value);
        }

        public bool ScanNothingActioned { get; set; }

        public SmartScanResultsViewModel ResultsViewModel
        {
            get => _resultsViewModel;
            private set => SetField(ref _resultsViewModel, value);
        }

        /// <summary>
        /// False until a full scan has run, whatever the scanners report.
        /// </summary>
        public bool AllSegmentsSatisfied => HasScanned && Scanners.All(p => p.IsSmartScanSegmentSatisfied);

        public ICommand ScanCommand { get; }

        /// <summary>
        /// A new array on each access. The order here is the order in which the segments run.
        /// </summary>
        private static IEnumerable<ISmartScanScannerViewModel> Scanners => new ISmartScanScannerViewModel[]
        {
            DuplicatesViewModel.Instance,
            StartupManagerViewModel.Instance
        };

        private SmartScanViewModel()
        {
            ScanCommand = new RelayCommand(StartScan);
        }

        /// <summary>
        /// AllSegmentsSatisfied is computed, so nothing else raises its change on the shared
        /// instance.
        /// </summary>
        public static void OnSegmentSatisfied()
        {
            Instance.OnPropertyChanged(nameof(AllSegmentsSatisfied));
        }

        public void StartScan(object parameter = null)
        {
            // The check and the set share one lock, so two concurrent calls cannot both start a
            // scan.
            lock (this)
            {
                if (IsScanning)
                    return;
                // Must run before IsScanning is set, because DismissResults does nothing while a
                // scan is running.
                DismissResults();
                IsScanning = true;
            }
            AsyncHelper.BeginExecute(() =>
            {
                foreach (var scanner in Scanners)
                    RunSegment(scanner);
                // Built only after every segment has finished, so each results model reads its
                // scanner's final state.
                ResultsViewModel = new SmartScanResultsViewModel();
                ScanNothingActioned = true;
                HasScanned = true;
                IsScanning = false;
                // Raised by hand because the value depends on HasScanned and on the scanners.
                OnPropertyChanged(nameof(AllSegmentsSatisfied));
            });
        }

        // Each segment runs on its own; the next starts when the previous reports ScanCompleted.
        private void RunSegment(ISmartScanScannerViewModel scanner)
        {
            using (var completed = new ManualResetEventSlim())
            {
                EventHandler onCompleted = (s, e) => completed.Set();
                // Subscribed before the scan starts, so a segment that completes synchronously is
                // not missed.
                scanner.ScanCompleted += onCompleted;
                try
                {
                    scanner.StartScanAsSmartScanSegment();
                    // After 30 minutes the scan only logs and moves on to the next segment. The
                    // handler is still removed below.
                    if (!completed.Wait(TimeSpan.FromMinutes(30)))
                        Log.Info(LogCat, $"Smart Scan segment {scanner.ScannerKeyName} did not complete");
                }
                finally
                {
                    scanner.ScanCompleted -= onCompleted;
                }
            }
        }

        public void DismissResults()
        {
            // Results stay in place while a scan runs.
            if (IsScanning)
                return;
            ResultsViewModel = null;
            HasScanned = false;
        }
    }
}
