using System;

namespace GUI.Win.ViewModel.SmartScan
{
    public interface ISmartScanScannerViewModel
    {
        string ScannerKeyName { get; }
        bool HasScannedAndFoundIssues { get; }
        bool IsSmartScanSegmentSatisfied { get; }
        event EventHandler ScanCompleted;
        void StartScanAsSmartScanSegment();
    }

    public interface ISmartScanServiceScannerViewModel
    {
        event EventHandler ServiceFaulted;
    }

    public interface ISmartScanResultsNavReturnableViewModel
    {
        bool ShowSmartScanResultsNavButton { get; set; }
    }

    public class SmartScanEventArgs : EventArgs
    {
        public string ScannerKeyName { get; }

        public SmartScanEventArgs(string scannerKeyName)
        {
            ScannerKeyName = scannerKeyName;
        }
    }
}
