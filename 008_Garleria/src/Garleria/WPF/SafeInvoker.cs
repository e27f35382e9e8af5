using System;
using System.Windows.Threading;

namespace Garleria.WPF
{
    public static class SafeInvoker
    {
        /// <summary>
        /// Runs the action at once when already on the dispatcher's thread (or when there is no
        /// dispatcher), otherwise waits for the dispatcher to run it.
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
