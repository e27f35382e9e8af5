using System;

namespace AviraLib
{
    /// <summary>
    /// OnDemandScanner raises this on worker threads for each non-clean result.
    /// </summary>
    public class ScanItemFoundArgs : EventArgs
    {
        public string FilePath { get; set; }
        public string ThreatName { get; set; }
        public string ThreatType { get; set; }
        public ScanItemCategory Category { get; set; }
        public bool RepairRequired { get; set; }
    }
}
