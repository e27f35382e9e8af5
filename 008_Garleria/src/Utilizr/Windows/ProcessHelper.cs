using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace Utilizr.Windows
{
    /// <summary>
    /// Finds running processes and their executable paths through WMI's Win32_Process.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// The process with this id; null when it is not running.
        /// </summary>
        public static WMIProcessInfo GetRunningProcess(int pid)
        {
            foreach (WMIProcessInfo info in Query("ProcessId = " + pid))
                return info;

            return null;
        }

        /// <summary>
        /// Every running process started from this executable (WQL compares paths
        /// case-insensitively).
        /// </summary>
        public static IEnumerable<WMIProcessInfo> GetRunningProcessesForFile(string path)
        {
            string literal = path.Replace("\\", "\\\\").Replace("'", "\\'");
            return Query("ExecutablePath = '" + literal + "'");
        }

        private static List<WMIProcessInfo> Query(string condition)
        {
            var result = new List<WMIProcessInfo>();
            string query = "SELECT ProcessId, ExecutablePath FROM Win32_Process WHERE " + condition;
            using (var searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection items = searcher.Get())
            {
                foreach (ManagementBaseObject item in items)
                {
                    using (item)
                    {
                        try
                        {
                            Process process = Process.GetProcessById(Convert.ToInt32(item["ProcessId"]));
                            result.Add(new WMIProcessInfo(process, item["ExecutablePath"] as string));
                        }
                        catch (ArgumentException)
                        {
                            // The process ended between the query and the lookup.
                        }
                    }
                }
            }

            return result;
        }
    }
}
