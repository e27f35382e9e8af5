using System;
using Avira.SavapiNET;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// Queue entry for an APC notification. Its processing function receives this item together
    /// with the callbacks to deliver through.
    /// </summary>
    public class ApcEventNotifyQueueItem : INotifyQueueItem
    {
        public NotifyQueueItemType NotificationType => NotifyQueueItemType.ApcEvent;

        public Action<INotifyQueueItem, IAntivirusServiceCallbacks> ProcessingFunc { get; }

        public ApcScanData ScanData { get; }

        public ApcEventNotifyQueueItem(ApcScanData scanData, Action<INotifyQueueItem, IAntivirusServiceCallbacks> processingFunc)
        {
            ScanData = scanData;
            ProcessingFunc = processingFunc;
        }
    }
}
