using System;
using SharedDesktop;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// Completion events set Progress to 1. Error events set only Error and leave Progress at 0.
    /// </summary>
    public class SDKDownloadEventArgs : EventArgs
    {
        public double Progress { get; set; }

        public SDKDownloader.SDKStatus Status { get; set; }

        public Exception Error { get; set; }
    }
}
