namespace SystemToolsWindows.DiskCleaner
{
    /// <summary>
    /// Running totals of one scan or clean, shared by every cleaner taking part in it.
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
