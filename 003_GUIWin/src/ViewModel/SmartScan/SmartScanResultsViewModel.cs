namespace GUI.Win.ViewModel.SmartScan
{
    public class SmartScanResultsViewModel
    {
        /// <summary>
        /// Both result models are built with this object, so they capture the scanners' state at
        /// the end of the scan.
        /// </summary>
        public DuplicateResultsViewModel DuplicatesViewModel { get; } = new DuplicateResultsViewModel();

        public StartupResultsViewModel StartupViewModel { get; } = new StartupResultsViewModel();
    }
}
