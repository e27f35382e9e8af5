namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Running totals for scanned, found and deleted items, each as a count and a byte sum; all
    /// start at zero.
    /// </summary>
    public class DiskCleanerTotals
    {
        public long Scanned { get; set; }
        public long ScannedBytes { get; set; }
        public long Found { get; set; }
        public long FoundBytes { get; set; }
        public long Deleted { get; set; }
        public long DeletedBytes { get; set; }
    }
}
