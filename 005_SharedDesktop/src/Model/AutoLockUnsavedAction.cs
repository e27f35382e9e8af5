namespace SharedDesktop.Model
{
    /// <summary>
    /// Lock is the zero value, so a Settings value that was never set means Lock.
    /// </summary>
    public enum AutoLockUnsavedAction
    {
        Lock,
        ShowWarning
    }
}
