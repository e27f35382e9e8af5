namespace SharedDesktop.SoftwareUpdate
{
    /// <summary>
    /// Asks whether a check or an update may go ahead.
    /// </summary>
    public delegate bool AllowUpdateEventHandler(bool isUserInitiated);

    public delegate void UpdateEventHandler(bool isUserInitiated);

    /// <summary>
    /// progress is the fraction of the current step done, 0 to 1.
    /// </summary>
    public delegate void UpdateStatusHandler(bool isUserInitiated, double progress, UpdateProgressStatus status);

    public delegate void UpdateFailedHandler(bool isUserInitiated, string errorMessage);
}
