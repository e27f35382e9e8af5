using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Utilizr.Logging;

namespace Utilizr.Async
{
    /// <summary>
    /// Runs work on its own background thread, in the Begin/End style: the returned IAsyncResult is
    /// handed to the callback when the work ends, and EndExecute rethrows what the work threw.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// Starts the action on a dedicated thread, so a worker that loops forever does not hold a
        /// pool thread. With wait, the call returns only once the action and its callback are done;
        /// it never throws the action's exception itself.
        /// </summary>
        public static IAsyncResult BeginExecute(Action action, AsyncCallback callback = null, bool wait = false)
        {
            Task task = Task.Factory.StartNew(() => action(), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            Task last;
            if (callback != null)
            {
                last = task.ContinueWith(t => callback(t), TaskScheduler.Default);
            }
            else
            {
                // Nobody will call EndExecute from a callback, so a failure is at least logged.
                last = task.ContinueWith(t => Log.Exception(t.Exception.GetBaseException()), CancellationToken.None,
                    TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            }

            if (wait)
                ((IAsyncResult)last).AsyncWaitHandle.WaitOne();

            return task;
        }

        /// <summary>
        /// Waits for the work to end and rethrows its exception, if it threw one.
        /// </summary>
        public static void EndExecute(IAsyncResult ar)
        {
            ((Task)ar).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits for every result, then rethrows the first failure among them.
        /// </summary>
        public static void WaitComplete(List<IAsyncResult> results)
        {
            foreach (var ar in results)
                ar.AsyncWaitHandle.WaitOne();

            foreach (var ar in results)
                EndExecute(ar);
        }
    }
}
