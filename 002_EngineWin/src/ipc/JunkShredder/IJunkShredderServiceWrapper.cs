/*
 * Gives blocking access to an IJunkShredderService proxy. Each method passes its arguments plus a
 * newly built Message to the task-returning remote call, then blocks on Result or Wait. Callers
 * therefore get plain bool or AuthResult values instead of tasks. A faulted remote call surfaces
 * as an AggregateException. The Wrapper extension creates a new wrapper for the given proxy each
 * time it is called.
 */
using System.Collections.Generic;
using SystemToolsWindows.DiskCleaner;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.JunkShredder
{
    public class IJunkShredderServiceWrapper
    {
        private IJunkShredderService _svc;

        public IJunkShredderServiceWrapper(IJunkShredderService svc)
        {
            _svc = svc;
        }

        public bool SetIdentity(uint pid)
        {
            // A separate Message is built for every request, so no message object is shared
            // between calls.
            return _svc.SetIdentity(pid, new Message()).Result;
        }

        public void AbortScan()
        {
            _svc.AbortScan(new Message()).Wait();
        }

        public bool StartScan(DiskCleanerInfo info, bool includeDownloads)
        {
            return _svc.StartScan(info, includeDownloads, new Message()).Result;
        }

        public bool QueueCleanChunk(IEnumerable<DiskItem> pathsToDelete)
        {
            return _svc.QueueCleanChunk(pathsToDelete, new Message()).Result;
        }

        public bool StartClean(DiskCleanerInfo info)
        {
            return _svc.StartClean(info, new Message()).Result;
        }

        public AuthResult Authenticate(string token)
        {
            return _svc.Authenticate(token, new Message()).Result;
        }
    }

    public static class IJunkShredderServiceWrapperExtensions
    {
        public static IJunkShredderServiceWrapper Wrapper(this IJunkShredderService svc)
        {
            return new IJunkShredderServiceWrapper(svc);
        }
    }
}
