using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Utilizr.Logging;

namespace Utilizr.Async
{
    public static class AsyncHelper
    {
        public static IAsyncResult BeginExecute(Action action, AsyncCallback callback = null, bool wait = false)
        {
            // LongRunning gives the action its own thread instead of a pool slot.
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

            // Waits on the continuation, so the callback has finished before this returns.
            if (wait)
                ((IAsyncResult)last).AsyncWaitHandle.WaitOne();

            // Returns the action's task, not the continuation, so EndExecute rethrows the action's
            // own exception.
            return task;
        }

        public static void EndExecute(IAsyncResult ar)
        {
            ((Task)ar).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits on every result before ending any, so the first failure is rethrown only after all
        /// have finished.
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
