using Utilizr.IPC;

namespace PasswordExtension.IPC
{
    /// <summary>
    /// Service contract for the password extension; it declares no members of its own.
    /// </summary>
    public interface IPwdExtService : IDuplexService
    {
    }
}
