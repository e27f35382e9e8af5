/*
 * Turns the asynchronous applications-service proxy and its callback proxy into blocking calls, so
 * callers get plain return values instead of Tasks. The service wrapper builds a new Message for
 * each request and waits for the remote result, while the callback wrapper forwards each scan or
 * uninstall notification and waits until it completes. The two Wrapper extension methods create a
 * wrapper around a given proxy. Each wrapper keeps only that proxy reference, and this code
 * enforces no order among the calls.
 */
using System.Collections.Generic;
using SystemToolsWindows.Applications;
using UiPath.CoreIpc;

using Utilizr.IPC;

namespace Engine.Win.ipc.Applications
{
    public class IApplicationsServiceWrapper
    {
        /// <summary>
        /// This is the wrapper's only state. It is set by the constructor and no method reassigns
        /// it, so every call goes through the same proxy.
        /// </summary>
        private IApplicationsService _svc;

        /// <summary>
        /// There is no null check, so a null proxy only fails with a NullReferenceException on the
        /// first method call.
        /// </summary>
        public IApplicationsServiceWrapper(IApplicationsService svc)
        {
            _svc = svc;
        }


        public bool StartScan(string userSID)
        {
            // A fresh Message is created per call; CoreIpc uses it to carry per-call context, so
            // one is never shared between calls.
            // Task.Result blocks and wraps a failure of the remote call in an AggregateException
            // rather than the original exception.
            return _svc.StartScan(userSID, new Message()).Result;
        }

        public void AbortScan()
        {
            // Wait() blocks until the remote side finishes and, like Result, rethrows a remote
            // failure inside an AggregateException.
            _svc.AbortScan(new Message()).Wait();
        }

        public bool SetProgramsToUninstall(List<ApplicationsEventArgs> applications)
        {
            // The list is sent as given, and the returned bool is whatever the remote side
            // reports.
            return _svc.SetProgramsToUninstall(applications, new Message()).Result;
        }

        public IEnumerable<ApplicationsEventArgs> GetProgramsToUninstall()
        {
            return _svc.GetProgramsToUninstall(new Message()).Result;
        }


        public void SendUninstallWorkerStarting()
        {
            _svc.SendUninstallWorkerStarting(new Message()).Wait();
        }


        public void SendItemStartingUninstall(ApplicationsEventArgs application)
        {
            _svc.SendItemStartingUninstall(application, new Message()).Wait();
        }

        public void SendItemUninstalled(ApplicationsEventArgs application)
        {
            _svc.SendItemUninstalled(application, new Message()).Wait();
        }


        public void SendUninstallWorkerCompleting()
        {
            _svc.SendUninstallWorkerCompleting(new Message()).Wait();
        }


        public AuthResult Authenticate(string token)
        {
            return _svc.Authenticate(token, new Message()).Result;
        }
    }


    public static class IApplicationsServiceExtensions
    {
        /// <summary>
        /// Each call builds a new wrapper, but since wrappers hold nothing beyond the proxy,
        /// several of them over one proxy behave alike.
        /// </summary>
        public static IApplicationsServiceWrapper Wrapper(this IApplicationsService svc)
        {
            return new IApplicationsServiceWrapper(svc);
        }
    }


    public class IApplicationsServiceCallbackWrapper
    {
        private IApplicationsServiceCallbacks _cb;

        public IApplicationsServiceCallbackWrapper(IApplicationsServiceCallbacks cb)
        {
            _cb = cb;
        }


        public void ScanStarted()
        {
            // Every notification blocks the sender until the client's handler finishes, so a slow
            // client delays the sender. It also means notifications sent from one thread arrive in
            // the order they were sent.
            _cb.ScanStarted().Wait();
        }

        public void ItemFound(ApplicationsEventArgs args)
        {
            _cb.ItemFound(args).Wait();
        }

        public void ItemStartingUninstall(ApplicationsEventArgs args)
        {
            _cb.ItemStartingUninstall(args).Wait();
        }

        public void ItemUninstalled(ApplicationsEventArgs args)
        {
            _cb.ItemUninstalled(args).Wait();
        }

        public void ScanComplete()
        {
            _cb.ScanComplete().Wait();
        }


        public void SetProgramsToUninstallStarted()
        {
            _cb.SetProgramsToUninstallStarted().Wait();
        }

        public void SetProgramsToUninstallComplete()
        {
            _cb.SetProgramsToUninstallComplete().Wait();
        }


        public void UninstallWorkerStarting()
        {
            _cb.UninstallWorkerStarting().Wait();
        }

        public void UninstallWorkerCompleting()
        {
            _cb.UninstallWorkerCompleting().Wait();
        }


        public void UninstallForXpAndLowerStarted()
        {
            _cb.UninstallForXpAndLowerStarted().Wait();
        }

        public void UninstallForXpAndLowerComplete()
        {
            _cb.UninstallForXpAndLowerComplete().Wait();
        }
    }


    public static class IApplicationsServiceCallbackExtensions
    {
        /// <summary>
        /// This mirrors the service-side extension and returns a new wrapper on every call.
        /// </summary>
        public static IApplicationsServiceCallbackWrapper Wrapper(this IApplicationsServiceCallbacks cb)
        {
            return new IApplicationsServiceCallbackWrapper(cb);
        }
    }
}
