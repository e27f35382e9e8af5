using System;
using System.Windows.Threading;

namespace Garleria.WPF
{
    public static class SafeInvoker
    {
        /// <summary>
        /// Runs inline on the dispatcher thread or when there is no dispatcher; otherwise blocks
        /// until Invoke finishes.
        /// </summary>
        public static void SafeInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
