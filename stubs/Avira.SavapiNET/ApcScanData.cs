// Stand-in for Avira.SavapiNET (see Savapi.cs): the result of a cloud (APC) lookup, which this
// stand-in never makes.
namespace Avira.SavapiNET
{
    public class ApcScanData
    {
    }
}
