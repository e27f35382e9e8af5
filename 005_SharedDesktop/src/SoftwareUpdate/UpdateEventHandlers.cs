namespace SharedDesktop.SoftwareUpdate
{
    public delegate bool AllowUpdateEventHandler(bool isUserInitiated);

    public delegate void UpdateEventHandler(bool isUserInitiated);

    public delegate void UpdateStatusHandler(bool isUserInitiated, double progress, UpdateProgressStatus status);

    public delegate void UpdateFailedHandler(bool isUserInitiated, string errorMessage);
}
