using System.Threading;
using Branding.Desktop;
using Utilizr.Threading;

namespace GUI.Win.Util.Mutexes
{
    /// <summary>
    /// Each class joins the brand name and its own class name into the event name, so every class
    /// gets a separate event. AutoReset means one Set releases one waiter and then resets.
    /// </summary>
    public static class ShowApp
    {
        private static readonly GlobalEventWaitHandle _handle = GlobalEventWaitHandle.New(false, Config.Instance.BrandName + "_" + nameof(ShowApp), EventResetMode.AutoReset);

        public static bool SafeWaitOne() => _handle.SafeWaitOne();

        public static bool Set() => _handle.Set();
    }

    public static class PwdVaultServer
    {
        private static readonly GlobalEventWaitHandle _handle = GlobalEventWaitHandle.New(false, Config.Instance.BrandName + "_" + nameof(PwdVaultServer), EventResetMode.AutoReset);

        public static bool SafeWaitOne() => _handle.SafeWaitOne();
    }

    public static class PwdVaultView
    {
        private static readonly GlobalEventWaitHandle _handle = GlobalEventWaitHandle.New(false, Config.Instance.BrandName + "_" + nameof(PwdVaultView), EventResetMode.AutoReset);

        public static bool SafeWaitOne() => _handle.SafeWaitOne();
    }
}
