/*
 * Gives callers a synchronous form of every IUrlBlockerService method. Each call passes a new,
 * empty Message and blocks on the returned task through Result or Wait. A failed task surfaces
 * here as an AggregateException and not as the service's error object.
 */
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.UrlBlock
{
    public class IUrlBlockerServiceWrapper
    {
        private IUrlBlockerService _svc;

        public IUrlBlockerServiceWrapper(IUrlBlockerService svc)
        {
            _svc = svc;
        }

        /// <summary>
        /// A null return means the service applied the change; otherwise Message explains why it
        /// did not, such as "Unauthenticated".
        /// </summary>
        public UrlBlockerServiceExeption Enable()
        {
            return _svc.Enable(new Message()).Result;
        }

        public UrlBlockerServiceExeption Disable()
        {
            return _svc.Disable(new Message()).Result;
        }

        public GetStateResult GetState()
        {
            return _svc.GetState(new Message()).Result;
        }

        public GetListResult GetWhitelist()
        {
            return _svc.GetWhitelist(new Message()).Result;
        }

        public GetListResult GetBlacklist()
        {
            return _svc.GetBlacklist(new Message()).Result;
        }

        public UserDomainsModificationResult WhitelistUrl(string url)
        {
            return _svc.WhitelistUrl(url, new Message()).Result;
        }

        public UserDomainsModificationResult RemoveWhitelistUrl(string url)
        {
            return _svc.RemoveWhitelistUrl(url, new Message()).Result;
        }

        public UserDomainsModificationResult BlacklistUrl(string url)
        {
            return _svc.BlacklistUrl(url, new Message()).Result;
        }

        public UserDomainsModificationResult RemoveBlacklistUrl(string url)
        {
            return _svc.RemoveBlacklistUrl(url, new Message()).Result;
        }

        /// <summary>
        /// Uses Wait because the service method returns no value.
        /// </summary>
        public void RefreshUserStatus()
        {
            _svc.RefreshUserStatus(new Message()).Wait();
        }

        public UrlBlockerServiceExeption UpdateBlockLowTrust(bool blockLowTrust)
        {
            return _svc.UpdateBlockLowTrust(blockLowTrust, new Message()).Result;
        }

        public UrlBlockerServiceExeption UpdateBlockCrypto(bool blockCrypto)
        {
            return _svc.UpdateBlockCrypto(blockCrypto, new Message()).Result;
        }

        /// <summary>
        /// Authenticate must succeed on this connection before the guarded calls above return
        /// anything but an unauthenticated error.
        /// </summary>
        public AuthResult Authenticate(string token)
        {
            return _svc.Authenticate(token, new Message()).Result;
        }
    }

    public static class IUrlBlockerServiceExtensions
    {
        /// <summary>
        /// Builds a new wrapper per call, each holding only the service reference.
        /// </summary>
        public static IUrlBlockerServiceWrapper Wrapper(this IUrlBlockerService svc)
        {
            return new IUrlBlockerServiceWrapper(svc);
        }
    }
}
