/*
 * Creates three named global events whose names include the brand name. The app-updating event
 * starts signalled and stays so until it is reset, while the other two start unsignalled and
 * release one waiter per signal.
 */
using Branding.Desktop;
using System.Threading;
using Utilizr;
using Utilizr.Threading;
using ho;

namespace Engine.Win
{
    public static class ServiceMutex
    {
        private const string MUTEX_SCOPE = "Global";
        private static string APP_UPDATING = Strings.SERVICE_MUTEX_GLOBALBACKSLASH + Loadable<Config>.Instance.BrandName + Strings.SERVICE_MUTEX_APPUPDATING;
        private static string SERVICE_RUNNING = Strings.SERVICE_MUTEX_GLOBALBACKSLASH + Loadable<Config>.Instance.BrandName + Strings.SERVICE_MUTEX_SERVICERUNNING;
        private static string TESTER_INVALIDATE_SERVICE = Strings.SERVICE_MUTEX_GLOBALBACKSLASH + Loadable<Config>.Instance.BrandName + Strings.SERVICE_MUTEX_TESTERINVALIDATE;

        /// <summary>
        /// Static initializers run in textual order, so the names above are set before these events
        /// are created from them.
        /// </summary>
        public static GlobalEventWaitHandle AppUpdating = GlobalEventWaitHandle.New(true, APP_UPDATING, EventResetMode.ManualReset);
        public static GlobalEventWaitHandle ServiceRunning = GlobalEventWaitHandle.New(false, SERVICE_RUNNING, EventResetMode.AutoReset);
        public static GlobalEventWaitHandle TesterInvalidateService = GlobalEventWaitHandle.New(false, TESTER_INVALIDATE_SERVICE, EventResetMode.AutoReset);
    }
}
