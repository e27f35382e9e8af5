using System;
using System.Linq;
using System.ServiceProcess;

namespace Utilizr.Windows
{
    public static class ServiceUtil
    {
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(120);

        public const string URL_BLOCK_SERVICE = "webshieldfilter";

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

        public static void StopWindowsService(string serviceName, TimeSpan timeout)
        {
            Stop(serviceName, timeout);
        }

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
