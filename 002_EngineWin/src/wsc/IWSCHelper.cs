namespace Engine.Win.wsc
{
    public enum WscHelperState
    {
        Off,
        On,
        Expired,
        OffDate,
        OnUptoDate,
    }

    public interface IWSCHelper
    {
        /// <summary>
        /// Installs in the Off state unless an initial state is given.
        /// </summary>
        void Install(WscHelperState initialState = WscHelperState.Off);

        void Uninstall();

        void SetProductState(WscHelperState state, bool upToDate);

        void SuspendForUpdates();

        void ResumeFromUpdates();
    }
}
