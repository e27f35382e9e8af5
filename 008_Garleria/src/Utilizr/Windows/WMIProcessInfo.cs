using System.Diagnostics;

namespace Utilizr.Windows
{
    /// <summary>
    /// A running process together with the executable path that WMI reports for it.
    /// </summary>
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
