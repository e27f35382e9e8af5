/*
 * Describes one URL the blocker acted on, for sending to IPC clients. The base constructor stores
 * the connection details, then looks up the process by id to add its name and path. Two sealed
 * variants fix IsWarning: false for a blocked URL, true for a warning.
 */
using System;
using System.Runtime.Serialization;
using SharedDesktop.Model;
using Utilizr.Windows;

namespace Engine.Win.ipc.UrlBlock
{
    [Serializable]
    public abstract class UrlEventArgs : EventArgs
    {
        [DataMember]
        public string Url { get; private set; }

        [DataMember]
        public string Host { get; private set; }

        [DataMember]
        public uint ProcessId { get; private set; }

        [DataMember]
        public int Port { get; private set; }

        [DataMember]
        public string Address { get; private set; }

        [DataMember]
        public UrlCategory Category { get; private set; }

        [DataMember]
        public string ProcessName { get; private set; }

        [DataMember]
        public string ProcessPath { get; private set; }

        /// <summary>
        /// Derived from Category and not stored, so it always agrees with the category; for
        /// example, a LowTrust category gives true.
        /// </summary>
        [DataMember]
        public bool IsLowTrust => Category == UrlCategory.LowTrust;

        [DataMember]
        public bool IsWarning { get; private set; }

        public UrlEventArgs(string url, string host, uint processId, int port, string address, UrlCategory category, bool isWarning)
        {
            Url = url;
            Host = host;
            ProcessId = processId;
            Port = port;
            Address = address;
            Category = category;
            IsWarning = isWarning;

            // If the lookup throws, for instance because the process has already exited,
            // ProcessName and ProcessPath stay null while the other fields are still set.
            try
            {
                var proc = ProcessHelper.GetRunningProcess((int)processId);
                ProcessName = proc.Process.ProcessName;
                ProcessPath = proc.ExecutablePath;
            }
            catch (Exception)
            {
            }
        }
    }

    [Serializable]
    public class UrlBlockedEventArgs : UrlEventArgs 
    {
        public UrlBlockedEventArgs(string url, string host, uint processId, int port, string address, UrlCategory category)
            : base(url, host, processId, port, address, category, false)
        {
        }
    }

    [Serializable]
    public class UrlWarningEventArgs : UrlEventArgs
    {
        /// <summary>
        /// Passes isWarning true, which is the only difference from UrlBlockedEventArgs.
        /// </summary>
        public UrlWarningEventArgs(string url, string host, uint processId, int port, string address, UrlCategory category) 
            : base(url, host, processId, port, address, category, true)
        {
        }
    }
}
