using System.Threading.Tasks;

namespace Utilizr.IPC
{
    /// <summary>
    /// A client's receiver of callbacks, told when its connection to the service drops.
    /// </summary>
    public interface ICallbackContext
    {
        Task RaiseDisconnectEvent();
    }
}
