// Stand-in for Avira.SavapiNET (see Savapi.cs): the result of a cloud (APC) lookup of a file.
namespace Avira.SavapiNET
{
    public class ApcScanData
    {
        public string FilePath { get; set; }
        public string ThreatName { get; set; }
    }
}
