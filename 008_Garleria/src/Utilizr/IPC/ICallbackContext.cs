using System.Threading.Tasks;

namespace Utilizr.IPC
{
    public interface ICallbackContext
    {
        /// <summary>
        /// Returns Task because proxied calls complete asynchronously over the connection.
        /// </summary>
        Task RaiseDisconnectEvent();
    }
}
