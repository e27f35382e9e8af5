// Stand-in for Avira.SavapiNET (see Savapi.cs): the result of a cloud (APC) lookup, which this
// stand-in never makes. The engine reports a lookup once when it starts and again when it ends.
namespace Avira.SavapiNET
{
    public class ApcScanData
    {
        public string FilePath { get; set; }
        public bool ScanComplete { get; set; }
        public bool IsClean { get; set; }
    }
}
