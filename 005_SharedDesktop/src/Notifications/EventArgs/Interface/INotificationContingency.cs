namespace SharedDesktop.Notifications.EventArgs.Interface
{
    public interface INotificationContingency
    {
        bool CanStillShow { get; }
    }
}
