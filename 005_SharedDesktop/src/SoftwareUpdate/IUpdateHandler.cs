using CyleRia.Api.Requests;

namespace SharedDesktop.SoftwareUpdate
{
    /// <summary>
    /// Installs a release on this platform for UpdateManager, reporting its steps through
    /// UpdateStatusChanged; Update throws when the install fails.
    /// </summary>
    public interface IUpdateHandler
    {
        event UpdateStatusHandler UpdateStatusChanged;

        void Update(VersionItem newVersion, bool isUserInitiated);
    }
}
