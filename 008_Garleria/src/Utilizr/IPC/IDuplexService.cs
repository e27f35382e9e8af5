using System.Threading.Tasks;
using UiPath.CoreIpc;

namespace Utilizr.IPC
{
    public interface IDuplexService
    {
        Task Ping();

        /// <summary>
        /// The server supplies the Message from the connection, so callers may pass null.
        /// </summary>
        Task RegisterForCallbacks(Message message);
    }
}
