/*
 * Turns the task-based IStartupProgramServiceCallbacks interface into blocking calls, which
 * StartupProgramsService uses when it broadcasts scan, state-change and duplicate-removal
 * progress. Each method passes its single argument, if it has one, straight to the matching
 * callback and waits on the returned task. The service's thread therefore stays in the call until
 * that task completes. A faulted task raises an AggregateException from Wait.
 */
using SystemToolsWindows.StartupItems;

namespace Engine.Win.ipc.StartupPrograms
{
    public class IStartupProgramServiceCallbackWrapper
    {
        IStartupProgramServiceCallbacks _cb;
        public IStartupProgramServiceCallbackWrapper(IStartupProgramServiceCallbacks cb)
        {
            _cb = cb;
        }
        public void ScanStarted()
        {
            _cb.ScanStarted().Wait();
        }
        public void ItemFound(StartupProgramEventArgs args)
        {
            _cb.ItemFound(args).Wait();
        }
        public void ItemLocationScanning(StartupProgramLocationScanningEventArgs args)
        {
            _cb.ItemLocationScanning(args).Wait();
        }
        public void ScanComplete()
        {
            _cb.ScanComplete().Wait();
        }
        public void ApplyStateChangesStarted()
        {
            _cb.ApplyStateChangesStarted().Wait();
        }
        public void StateChanged(StartupProgramEventArgs args)
        {
            _cb.StateChanged(args).Wait();
        }
        public void ApplyStateChangesComplete()
        {
            _cb.ApplyStateChangesComplete().Wait();
        }
        public void RemoveDuplicateStarted()
        {
            _cb.RemoveDuplicateStarted().Wait();
        }
        public void RemoveDuplicateComplete()
        {
            _cb.RemoveDuplicateComplete().Wait();
        }
    }
    public static class IStartupProgramServiceCallbackExtensions
    {
        /// <summary>
        /// Returns a new wrapper on each call; nothing is cached, and the wrapper holds no state
        /// beyond the callback reference.
        /// </summary>
        public static IStartupProgramServiceCallbackWrapper Wrapper(this IStartupProgramServiceCallbacks cb)
        {
            return new IStartupProgramServiceCallbackWrapper(cb);
        }
    }
}
