using System.Threading.Tasks;
using UiPath.CoreIpc;
using Utilizr.IPC;

namespace Engine.Win.ipc.UrlBlock
{
    /// <summary>
    /// Enable, Disable and the two Update calls hand back a UrlBlockerServiceExeption as a result
    /// value. Whitelist and blacklist edits return UserDomainsModificationResult instead.
    /// </summary>
    public interface IUrlBlockerService : IDuplexService, IAuthenticatedService
    {
        Task<UrlBlockerServiceExeption> UpdateBlockLowTrust(bool blockLowTrust, Message message);

        Task<UrlBlockerServiceExeption> UpdateBlockCrypto(bool blockCrypto, Message message);

        Task<UrlBlockerServiceExeption> Enable(Message message);

        Task<UrlBlockerServiceExeption> Disable(Message message);

        Task<GetStateResult> GetState(Message message);

        Task<GetListResult> GetWhitelist(Message message);

        Task<GetListResult> GetBlacklist(Message message);

        Task<UserDomainsModificationResult> WhitelistUrl(string url, Message message);

        Task<UserDomainsModificationResult> RemoveWhitelistUrl(string url, Message message);

        Task<UserDomainsModificationResult> BlacklistUrl(string url, Message message);

        Task<UserDomainsModificationResult> RemoveBlacklistUrl(string url, Message message);

        Task RefreshUserStatus(Message message);
    }
}
