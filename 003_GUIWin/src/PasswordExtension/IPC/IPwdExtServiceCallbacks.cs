namespace PasswordExtension.IPC
{
    /// <summary>
    /// Callback contract paired with IPwdExtService; it has no members.
    /// </summary>
    public interface IPwdExtServiceCallbacks
    {
    }
}
