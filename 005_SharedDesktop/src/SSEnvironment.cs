using System;
using System.Linq;
using Utilizr.Info;
using Utilizr.Logging;

namespace SharedDesktop
{
    public static class SSEnvironment
    {
        static int? _scanThreadCount = null;
        /// <summary>
        /// 1073741824 bytes is 1024^3, that is 1 GiB.
        /// </summary>
        public static ulong ScanThreadCountRamThreshold => 1073741824UL; //due to thrashing, go ahead and set 1 thread when installed ram is <= 1GB
        public static int ScanThreadCount
        {
            get
            {
                // Worked out once, on first read, then cached for the life of the process.
                if (!_scanThreadCount.HasValue)
                {
                    if (Platform.IsVistaAndLower)
                    {
                        _scanThreadCount = 1;
                    }
                    else
                    {
                        ulong? ram = null;
                        try
                        {
                            ram = Platform.Ram; //Ram reads Win32_ComputerSystem through WMI, which can fail on PCs without WMI permissions
                        }
                        catch (Exception) { }
                        // If RAM cannot be read, ram stays null and the core-based count below is
                        // used.
                        if (ram != null && ram <= ScanThreadCountRamThreshold) //due to thrashing, go ahead and set 1 thread when installed ram is <= 1GB
                        { 
                            _scanThreadCount = 1;
                        }
                        else
                        {
                            //this will start off with threads = 1/2 of processor cores, with an upper limit of 3 threads (i.e from test usually going above threads=3 for scanning starts to yield diminishing returns and the process starts to consume heavy resources).
                            _scanThreadCount = Math.Min(Math.Max(Environment.ProcessorCount / 2, 1), 3);
                        }
                    }

                    // _scanThreadCount is already set here, so reading the property does not enter
                    // this branch again.
                    Log.Info("SSEnvironment", $"{nameof(ScanThreadCount)}={ScanThreadCount}");
                }

                return _scanThreadCount.Value;
            }
        }
    }
}
