using System.Threading.Tasks;
using PasswordExtension.IPC;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace GUI.Win.IPC
{
    // The app's endpoint for the browser extension's native messaging host.
    public class PwdExtService : IPwdExtService
    {
        private readonly ServiceCallbackManager<IPwdExtServiceCallbacks> _callbackManager = new ServiceCallbackManager<IPwdExtServiceCallbacks>();

        public Task Ping()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds the caller to the callback manager so that later callbacks can reach it. Ping only
        /// confirms that the endpoint answers.
        /// </summary>
        public Task RegisterForCallbacks(Message message)
        {
            _callbackManager.AddSubscriber(message);
            return Task.CompletedTask;
        }
    }
}
