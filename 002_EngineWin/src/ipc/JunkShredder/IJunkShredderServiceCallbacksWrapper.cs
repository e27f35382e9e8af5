/*
 * Lets code call the scan and clean notifications of an IJunkShredderServiceCallbacks proxy as
 * ordinary blocking methods. Every method forwards its arguments to the matching task-returning
 * callback and waits for it, so the caller's thread does not continue until the receiver has
 * handled the notification. The Wrapper extension builds a fresh wrapper around the given proxy on
 * each call.
 */
using SystemToolsWindows.DiskCleaner;

namespace Engine.Win.ipc.JunkShredder
{
    public class IJunkShredderServiceCallbackWrapper
    {
        IJunkShredderServiceCallbacks _cb;

        public IJunkShredderServiceCallbackWrapper(IJunkShredderServiceCallbacks cb)
        {
            _cb = cb;
        }

        public void ScanStarted()
        {
            // Wait blocks until the callback task ends, and rethrows any fault from that task
            // wrapped in an AggregateException.
            _cb.ScanStarted().Wait();
        }

        public void ItemFound(DiskItemFoundEventArgs args)
        {
            _cb.ItemFound(args).Wait();
        }

        public void ItemScanned(DiskItemScannedEventArgs args)
        {
            _cb.ItemScanned(args).Wait();
        }

        public void ScanComplete()
        {
            _cb.ScanComplete().Wait();
        }

        public void CleanStarted()
        {
            _cb.CleanStarted().Wait();
        }

        public void ItemDeleted(DiskItemDeletedEventArgs args)
        {
            _cb.ItemDeleted(args).Wait();
        }

        public void CleanComplete()
        {
            _cb.CleanComplete().Wait();
        }
    }

    public static class IJunkShredderServiceCallbackExtensions
    {
        public static IJunkShredderServiceCallbackWrapper Wrapper(this IJunkShredderServiceCallbacks cb)
        {
            return new IJunkShredderServiceCallbackWrapper(cb);
        }
    }
}
