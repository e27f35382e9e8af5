using System.IO;
using Avira.SavapiNET;
using Utilizr.Info;
using Utilizr.Logging;

namespace AviraLib
{
    public class Antivirus
    {
        private const string LogCat = "antivirus";

        /// <summary>
        /// The engine's I/O library, which also has to sit beside the program.
        /// </summary>
        public static string AvgioDll => "avgio.dll";

        public static void CopyAvgioDll()
        {
            string source = Path.Combine(Savapi.SavapiSdkBinPath, AvgioDll);
            string destination = Path.Combine(AppInfo.AppDirectory, AvgioDll);
            if (!File.Exists(source))
            {
                Log.Info(LogCat, $"{source} not found, nothing to copy");
                return;
            }
            File.Copy(source, destination, true);
        }
    }
}
