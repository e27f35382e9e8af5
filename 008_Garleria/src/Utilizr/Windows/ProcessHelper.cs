using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace Utilizr.Windows
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Returns the first match, or null if none is found, including when the process has
        /// already exited.
        /// </summary>
        public static WMIProcessInfo GetRunningProcess(int pid)
        {
            foreach (WMIProcessInfo info in Query("ProcessId = " + pid))
                return info;

            return null;
        }

        public static IEnumerable<WMIProcessInfo> GetRunningProcessesForFile(string path)
        {
            // Escapes backslashes and quotes for the WQL string literal, so C:\a'b becomes
            // C:\\a\'b.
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
                    // Each WMI object is disposed as soon as it has been read.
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
