using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Utilizr.Logging;

namespace Utilizr.Threading
{
    /// <summary>
    /// A named system-wide event, so the service and the app can signal each other. It is created
    /// open to every user, since the service and the app run under different accounts. Where the
    /// platform cannot make a named event (Mono supports them only in limited ways), it falls back
    /// to an unnamed one, which signals within this process only.
    /// </summary>
    public class GlobalEventWaitHandle
    {
        private readonly EventWaitHandle _handle;

        private GlobalEventWaitHandle(EventWaitHandle handle)
        {
            _handle = handle;
        }

        public static GlobalEventWaitHandle New(bool initialState, string name, EventResetMode mode)
        {
            try
            {
                var security = new EventWaitHandleSecurity();
                security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));
                return new GlobalEventWaitHandle(new EventWaitHandle(initialState, mode, name, out _, security));
            }
            catch (Exception ex)
            {
                Log.Exception(LoggingLevel.Warning, ex, "Named event {0} unavailable, using an unnamed one", name);
                return new GlobalEventWaitHandle(new EventWaitHandle(initialState, mode));
            }
        }

        public bool Set() => _handle.Set();

        public bool Reset() => _handle.Reset();

        /// <summary>
        /// Waits for the event (by default without end) and tells whether it came; a closed handle
        /// gives false instead of throwing.
        /// </summary>
        public bool SafeWaitOne(int millisecondsTimeout = Timeout.Infinite, bool exitContext = false)
        {
            try
            {
                return _handle.WaitOne(millisecondsTimeout, exitContext);
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
