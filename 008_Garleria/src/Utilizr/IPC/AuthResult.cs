namespace Utilizr.IPC
{
    /// <summary>
    /// Success is zero, the enum's default value.
    /// </summary>
    public enum AuthResult
    {
        Success,
        Failure,
    }
}
