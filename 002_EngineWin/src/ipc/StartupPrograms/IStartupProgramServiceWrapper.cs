/*
 * Wraps the IStartupProgramService IPC proxy so callers can run scan, abort, state-change,
 * duplicate-removal and authentication operations synchronously. Each method appends a new
 * UiPath.CoreIpc.Message and blocks on the task, and Result hands back the service's reply.
 */
namespace Engine.Win.ipc.StartupPrograms
{
    public class IStartupProgramServiceWrapper
    {
        private IStartupProgramService _svc;
        public IStartupProgramServiceWrapper(IStartupProgramService svc)
        {
            _svc = svc;
        }
        /// <summary>
        /// In StartupProgramsService a true reply means the scan was accepted and launched, not
        /// finished; progress and completion arrive through the callback interface.
        /// </summary>
        public bool Scan(string userSID)
        {
            return _svc.Scan(userSID, new UiPath.CoreIpc.Message()).Result;
        }
        public void AbortScan()
        {
            _svc.AbortScan(new UiPath.CoreIpc.Message()).Wait();
        }
        public bool ApplyStateChange(SystemToolsWindows.StartupItems.StartupProgramEventArgs startupProgram, bool newStateIsEnabled, string userSID)
        {
            return _svc.ApplyStateChange(startupProgram, newStateIsEnabled, userSID, new UiPath.CoreIpc.Message()).Result;
        }
        public bool RemoveDuplicates(SystemToolsWindows.StartupItems.StartupProgramEventArgs duplicate)
        {
            return _svc.RemoveDuplicates(duplicate, new UiPath.CoreIpc.Message()).Result;
        }
        public Utilizr.IPC.AuthResult Authenticate(string token)
        {
            return _svc.Authenticate(token, new UiPath.CoreIpc.Message()).Result;
        }
    }
    public static class IStartupProgramServiceExtensions
    {
        public static IStartupProgramServiceWrapper Wrapper(this IStartupProgramService svc)
        {
            return new IStartupProgramServiceWrapper(svc);
        }
    }
}
