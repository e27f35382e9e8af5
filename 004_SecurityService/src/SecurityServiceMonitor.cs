using System;
using System.ServiceProcess;
using System.Threading;
using Utilizr.Async;
using Utilizr.Logging;

namespace SecurityService
{
    public class SecurityServiceMonitor : ServiceBase
    {
        private const string LOG_CAT = "security_service_monitor";
        private static readonly TimeSpan CheckInterval = TimeSpan.FromMinutes(1);

        private readonly ManualResetEvent _stop = new ManualResetEvent(false);

        public SecurityServiceMonitor()
        {
            ServiceName = Program.MONITOR_SERVICE_NAME;
        }

        protected override void OnStart(string[] args)
        {
            Log.Info(LOG_CAT, "monitor started");
            // Cleared on every start, so an event left set by an earlier OnStop does not end the
            // new loop at once.
            _stop.Reset();
            AsyncHelper.BeginExecute(() =>
            {
                // The first check comes one minute after start. Once OnStop sets the event, the
                // loop exits without another check.
                while (!_stop.WaitOne(CheckInterval))
                    EnsureServiceRunning();
            }, null, false);
        }

        protected override void OnStop()
        {
            _stop.Set();
            Log.Info(LOG_CAT, "monitor stopped");
        }

        private static void EnsureServiceRunning()
        {
            try
            {
                using (var service = new ServiceController(Program.SERVICE_NAME))
                {
                    // Only a fully stopped service is started. Pending states are left alone.
                    if (service.Status != ServiceControllerStatus.Stopped)
                        return;
                    Log.Info(LOG_CAT, "service stopped, restarting it");
                    service.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(LOG_CAT, ex);
            }
        }
    }
}
