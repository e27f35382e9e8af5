/*
 * Turns the async client callbacks into blocking calls. Each method waits on its callback's task,
 * so the calling thread is held until that callback finishes. A failed callback rethrows as an
 * AggregateException from Wait.
 */
using Utilizr.IPC;

namespace Engine.Win.ipc.UrlBlock
{
    public class IUrlBlockerServiceCallbackWrapper
    {
        private IUrlBlockerServiceCallbacks _cb;

        public IUrlBlockerServiceCallbackWrapper(IUrlBlockerServiceCallbacks cb)
        {
            _cb = cb;
        }

        public void NotifyUrlBlocked(UrlBlockedEventArgs urlBlockArgs)
        {
            _cb.NotifyUrlBlocked(urlBlockArgs).Wait();
        }

        public void NotifyUrlWarning(UrlWarningEventArgs urlWarnArgs)
        {
            _cb.NotifyUrlWarning(urlWarnArgs).Wait();
        }

        public void RaiseEnabledEvent()
        {
            _cb.RaiseEnabledEvent().Wait();
        }

        public void RaiseDisabledEvent()
        {
            _cb.RaiseDisabledEvent().Wait();
        }
    }

    public static class IUrlBlockerServiceCallbackExtensions
    {
        /// <summary>
        /// Builds a new wrapper on every call; the wrapper holds no state beyond the callback
        /// reference.
        /// </summary>
        public static IUrlBlockerServiceCallbackWrapper Wrapper(this IUrlBlockerServiceCallbacks cb)
        {
            return new IUrlBlockerServiceCallbackWrapper(cb);
        }
    }
}
