using CyleRia.Api.Requests;

namespace SharedDesktop.SoftwareUpdate
{
    public interface IUpdateHandler
    {
        event UpdateStatusHandler UpdateStatusChanged;

        void Update(VersionItem newVersion, bool isUserInitiated);
    }
}
