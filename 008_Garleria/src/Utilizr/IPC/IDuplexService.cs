using System.Threading.Tasks;
using UiPath.CoreIpc;

namespace Utilizr.IPC
{
    /// <summary>
    /// A service that calls its clients back: a client registers its connection for callbacks.
    /// </summary>
    public interface IDuplexService
    {
        Task Ping();

        Task RegisterForCallbacks(Message message);
    }
}
