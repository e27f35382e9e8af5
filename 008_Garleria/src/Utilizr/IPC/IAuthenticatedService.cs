using System.Threading.Tasks;
using UiPath.CoreIpc;

namespace Utilizr.IPC
{
    public interface IAuthenticatedService
    {
        /// <summary>
        /// The Message argument is filled in by the receiving side, not sent by the caller.
        /// </summary>
        Task<AuthResult> Authenticate(string token, Message message);
    }
}
