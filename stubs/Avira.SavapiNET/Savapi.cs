// Stand-in for Avira.SavapiNET, the .NET wrapper of the antivirus scanning engine SDK (a host
// library, not rebuilt here). Only the members the project calls.
using System;
using System.IO;

namespace Avira.SavapiNET
{
    public static class Savapi
    {
        /// <summary>
        /// The folder of the engine's own files (licence, definitions, updater): the sdk folder of
        /// the host program.
        /// </summary>
        public static string SavapiSdkBinPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AntivirusService", "sdk");
    }
}
