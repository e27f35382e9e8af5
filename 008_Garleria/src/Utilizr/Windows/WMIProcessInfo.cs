using System.Diagnostics;

namespace Utilizr.Windows
{
    public class WMIProcessInfo
    {
        public Process Process { get; }

        public string ExecutablePath { get; }

        public WMIProcessInfo(Process process, string executablePath)
        {
            Process = process;
            ExecutablePath = executablePath;
        }
    }
}
