using System;
using System.Linq;
using System.ServiceProcess;

namespace Utilizr.Windows
{
    /// <summary>
    /// Checks, starts and stops Windows services and drivers by name through the service control
    /// manager.
    /// </summary>
    public static class ServiceUtil
    {
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(120);

        /// <summary>
        /// The service of the web shield's network filter driver (webshieldfilter.sys).
        /// </summary>
        public const string URL_BLOCK_SERVICE = "webshieldfilter";

        /// <summary>
        /// True when a service or a driver with this name is registered (names compare
        /// case-insensitively, as in the service control manager).
        /// </summary>
        public static bool IsInstalled(string serviceName)
        {
            return ServiceController.GetServices()
                .Concat(ServiceController.GetDevices())
                .Any(sc => string.Equals(sc.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsRunning(string serviceName)
        {
            if (!IsInstalled(serviceName))
                return false;

            using (var sc = new ServiceController(serviceName))
            {
                return sc.Status == ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// Starts the service unless it already runs, and waits up to two minutes for it to run;
        /// throws when it does not.
        /// </summary>
        public static void StartWindowsService(string serviceName)
        {
            using (var sc = new ServiceController(serviceName))
            {
                if (sc.Status == ServiceControllerStatus.Running)
                    return;

                if (sc.Status != ServiceControllerStatus.StartPending)
                    sc.Start();

                sc.WaitForStatus(ServiceControllerStatus.Running, StartTimeout);
            }
        }

        /// <summary>
        /// Stops the service if it is installed and not stopped, and waits up to the timeout for it to
        /// stop; throws System.ServiceProcess.TimeoutException when it does not.
        /// </summary>
        public static void StopWindowsService(string serviceName, TimeSpan timeout)
        {
            Stop(serviceName, timeout);
        }

        /// <summary>
        /// Stops the service and waits, with no time limit, until it has stopped.
        /// </summary>
        public static void StopServiceWait(string serviceName)
        {
            Stop(serviceName, null);
        }

        private static void Stop(string serviceName, TimeSpan? timeout)
        {
            if (!IsInstalled(serviceName))
                return;

            using (var sc = new ServiceController(serviceName))
            {
                if (sc.Status == ServiceControllerStatus.Stopped)
                    return;

                if (sc.Status != ServiceControllerStatus.StopPending)
                    sc.Stop();

                if (timeout == null)
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                else
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout.Value);
            }
        }
    }
}
