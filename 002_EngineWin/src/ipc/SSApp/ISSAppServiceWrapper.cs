/*
 * Gives synchronous access to the ISSAppService IPC service. Every method adds a new
 * UiPath.CoreIpc.Message as the trailing argument, calls the service method of the same name and
 * blocks on the returned task. It uses Result when a value comes back and Wait otherwise. Because
 * the Message is created fresh for each call, callers never supply one. Faults from the service
 * call arrive wrapped in an AggregateException.
 */
using SharedDesktop.SoftwareUpdate;

namespace Engine.Win.ipc.SSApp
{
    public class ISSAppServiceWrapper
    {
        ISSAppService _svc;
        public ISSAppServiceWrapper(ISSAppService svc)
        {
            _svc = svc;
        }

        public void FlushLogs()
        {
            _svc.FlushLogs(new UiPath.CoreIpc.Message()).Wait();
        }

        public bool CheckForUpdates(string releaseStream, bool isUserInitiated, bool allowSameVersionForRepair)
        {
            return _svc.CheckForUpdates(releaseStream, isUserInitiated, allowSameVersionForRepair, new UiPath.CoreIpc.Message()).Result;
        }

        public bool AddChromeExtensionKey(string userSID, string extensionID)
        {
            return _svc.AddChromeExtensionKey(userSID, extensionID, new UiPath.CoreIpc.Message()).Result;
        }

        public void AddNativeMessageHostKeys()
        {
            _svc.AddNativeMessageHostKeys(new UiPath.CoreIpc.Message()).Wait();
        }

        public void InvalidateLocale(string locale)
        {
            _svc.InvalidateLocale(locale, new UiPath.CoreIpc.Message()).Wait();
        }

        public void InvalidateAccountType()
        {
            _svc.InvalidateAccountType(new UiPath.CoreIpc.Message()).Wait();
        }

        /// <summary>
        /// Blocks until the service answers and returns its AuthResult as it is; nothing here
        /// inspects or caches the result.
        /// </summary>
        public Utilizr.IPC.AuthResult Authenticate(string token)
        {
            return _svc.Authenticate(token, new UiPath.CoreIpc.Message()).Result;
        }
    }
    public static class ISSAppServiceExtensions
    {
        public static ISSAppServiceWrapper Wrapper(this ISSAppService svc)
        {
            return new ISSAppServiceWrapper(svc);
        }
    }
}
