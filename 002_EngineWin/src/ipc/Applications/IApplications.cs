using System.Collections.Generic;
using SystemToolsWindows.Applications;
using UiPath.CoreIpc;

using Utilizr.IPC;

namespace Engine.Win.ipc.Applications
{
    /// <summary>
    /// Blocking facade over IApplicationsService: every call waits on the returned task, so the
    /// calling thread is held until the service replies.
    /// </summary>
    public class IApplicationsServiceWrapper
    {
        private IApplicationsService _svc;

        public IApplicationsServiceWrapper(IApplicationsService svc)
        {
            _svc = svc;
        }


        public bool StartScan(string userSID)
        {
            // A fresh Message is created per call; CoreIpc uses it to carry per-call context, so
            // one is never shared between calls.
            var t = _svc.StartScan(userSID, new Message());
            // Task.Result blocks and wraps a failure of the remote call in an AggregateException
            // rather than the original exception.
            return t.Result;
        }

        public void AbortScan()
        {
            var t = _svc.AbortScan(new Message());
            t.Wait();
        }

        public bool SetProgramsToUninstall(List<ApplicationsEventArgs> applications)
        {
            var t = _svc.SetProgramsToUninstall(applications, new Message());
            return t.Result;
        }

        public IEnumerable<ApplicationsEventArgs> GetProgramsToUninstall()
        {
            var t = _svc.GetProgramsToUninstall(new Message());
            return t.Result;
        }


        public void SendUninstallWorkerStarting()
        {
            var t = _svc.SendUninstallWorkerStarting(new Message());
            t.Wait();
        }


        public void SendItemStartingUninstall(ApplicationsEventArgs application)
        {
            var t = _svc.SendItemStartingUninstall(application, new Message());
            t.Wait();
        }

        public void SendItemUninstalled(ApplicationsEventArgs application)
        {
            var t = _svc.SendItemUninstalled(application, new Message());
            t.Wait();
        }


        public void SendUninstallWorkerCompleting()
        {
            var t = _svc.SendUninstallWorkerCompleting(new Message());
            t.Wait();
        }


        /// <summary>
        /// Only works when the object behind the proxy also implements IAuthenticatedService;
        /// otherwise the cast throws InvalidCastException.
        /// </summary>
        public AuthResult Authenticate(string s)
        {
            var t = ((IAuthenticatedService)_svc).Authenticate(s, new Message());
            return t.Result;
        }
    }


    /// <summary>
    /// Lets callers write svc.Wrapper() to get the blocking form; each call builds a new wrapper
    /// around the same proxy.
    /// </summary>
    public static class IApplicationsServiceExtensions
    {
        public static IApplicationsServiceWrapper Wrapper(this IApplicationsService svc)
        {
            return new IApplicationsServiceWrapper(svc);
        }
    }


    /// <summary>
    /// Blocking facade the service side uses to raise events on the client; each method returns
    /// only after the client has handled the callback.
    /// </summary>
    public class IApplicationsServiceCallbackWrapper
    {
        private IApplicationsServiceCallbacks _cb;

        public IApplicationsServiceCallbackWrapper(IApplicationsServiceCallbacks cb)
        {
            _cb = cb;
        }


        public void ScanStarted()
        {
            // Waiting here means a slow or stalled client handler holds up the service thread that
            // raised the event.
            var t = _cb.ScanStarted();
            t.Wait();
        }

        public void ItemFound(ApplicationsEventArgs args)
        {
            var t = _cb.ItemFound(args);
            t.Wait();
        }

        public void ItemStartingUninstall(ApplicationsEventArgs args)
        {
            var t = _cb.ItemStartingUninstall(args);
            t.Wait();
        }

        public void ItemUninstalled(ApplicationsEventArgs args)
        {
            var t = _cb.ItemUninstalled(args);
            t.Wait();
        }

        public void ScanComplete()
        {
            var t = _cb.ScanComplete();
            t.Wait();
        }


        public void SetProgramsToUninstallStarted()
        {
            var t = _cb.SetProgramsToUninstallStarted();
            t.Wait();
        }

        public void SetProgramsToUninstallComplete()
        {
            var t = _cb.SetProgramsToUninstallComplete();
            t.Wait();
        }


        public void UninstallWorkerStarting()
        {
            var t = _cb.UninstallWorkerStarting();
            t.Wait();
        }

        public void UninstallWorkerCompleting()
        {
            var t = _cb.UninstallWorkerCompleting();
            t.Wait();
        }


        /// <summary>
        /// Separate callback pair for the XP-and-lower removal path, kept apart from the worker
        /// starting and completing events.
        /// </summary>
        public void UninstallForXpAndLowerStarted()
        {
            var t = _cb.UninstallForXpAndLowerStarted();
            t.Wait();
        }

        public void UninstallForXpAndLowerComplete()
        {
            var t = _cb.UninstallForXpAndLowerComplete();
            t.Wait();
        }
    }


    public static class IApplicationsServiceCallbackExtensions
    {
        public static IApplicationsServiceCallbackWrapper Wrapper(this IApplicationsServiceCallbacks cb)
        {
            return new IApplicationsServiceCallbackWrapper(cb);
        }
    }
}
