namespace Engine.Win.wsc
{
    /// <summary>
    /// The product's state as reported to the Security Center. OffDate and OnUptoDate carry the
    /// definitions' state with them.
    /// </summary>
    public enum WscHelperState
    {
        Off,
        On,
        Expired,
        OffDate,
        OnUptoDate,
    }

    /// <summary>
    /// Registers the product with the Security Center of one kind of Windows and reports its state.
    /// </summary>
    public interface IWSCHelper
    {
        void Install(WscHelperState initialState = WscHelperState.Off);

        void Uninstall();

        void SetProductState(WscHelperState state, bool upToDate);

        void SuspendForUpdates();

        void ResumeFromUpdates();
    }
}
