using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Utilizr.Logging;

namespace Utilizr.Threading
{
    public class GlobalEventWaitHandle
    {
        private readonly EventWaitHandle _handle;

        private GlobalEventWaitHandle(EventWaitHandle handle)
        {
            _handle = handle;
        }

        /// <summary>
        /// Opens or creates a named event that any account may wait on and signal. On failure it
        /// falls back to an unnamed event, which other processes cannot reach.
        /// </summary>
        public static GlobalEventWaitHandle New(bool initialState, string name, EventResetMode mode)
        {
            try
            {
                var security = new EventWaitHandleSecurity();
                // WorldSid is Everyone. Granting only Synchronize and Modify is enough to wait,
                // set and reset.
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
        /// A disposed handle returns false instead of throwing, the same result as a timeout.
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
