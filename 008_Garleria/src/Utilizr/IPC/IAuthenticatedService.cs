using System.Threading.Tasks;
using UiPath.CoreIpc;

namespace Utilizr.IPC
{
    /// <summary>
    /// A service whose guarded calls need the client's connection to be authenticated first.
    /// </summary>
    public interface IAuthenticatedService
    {
        Task<AuthResult> Authenticate(string token, Message message);
    }
}
