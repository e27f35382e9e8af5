namespace SharedDesktop.Notifications.EventArgs.Interface
{
    /// <summary>
    /// A toast that may stop being true while it waits to be shown.
    /// </summary>
    public interface INotificationContingency
    {
        bool CanStillShow { get; }
    }
}
