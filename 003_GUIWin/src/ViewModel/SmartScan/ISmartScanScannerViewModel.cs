using System;

namespace GUI.Win.ViewModel.SmartScan
{
    public interface ISmartScanScannerViewModel
    {
        string ScannerKeyName { get; }
        bool IsSmartScanSegmentSatisfied { get; }
        /// <summary>
        /// RunSegment blocks on this event; a scanner that never raises it holds the Smart Scan
        /// until the wait times out.
        /// </summary>
        event EventHandler ScanCompleted;
        void StartScanAsSmartScanSegment();
    }

    public interface ISmartScanServiceScannerViewModel
    {
    }

    public interface ISmartScanResultsNavReturnableViewModel
    {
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
