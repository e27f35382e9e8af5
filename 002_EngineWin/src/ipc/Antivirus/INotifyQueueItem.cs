using System;

namespace Engine.Win.ipc.Antivirus
{
    /// <summary>
    /// Tells a queue consumer which kind of item it holds.
    /// </summary>
    public enum NotifyQueueItemType
    {
        MalwareFound,
        ApcEvent,
    }

    public interface INotifyQueueItem
    {
        NotifyQueueItemType NotificationType { get; }

        Action<INotifyQueueItem, IAntivirusServiceCallbacks> ProcessingFunc { get; }
    }
}
