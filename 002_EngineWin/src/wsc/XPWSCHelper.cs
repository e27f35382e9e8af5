/*
 * Implements the helper for XP by forwarding to the WMIStatus XP calls; Install ignores
 * initialState, any state but On is reported as off, and update suspension does nothing.
 */
using Engine.Win.wsc.Products;

namespace Engine.Win.wsc
{
    public class XPWSCHelper : IWSCHelper
    {
        public void Install(WscHelperState initialState = WscHelperState.Off)
        {
            WMIStatus.InstallXP();
        }

        public void Uninstall()
        {
            WMIStatus.UninstallXP();
        }

        public void SetProductState(WscHelperState state, bool upToDate)
        {
            WMIStatus.UpdateStateXP(state == WscHelperState.On, upToDate);
        }

        public void SuspendForUpdates()
        {
        }

        public void ResumeFromUpdates()
        {
        }
    }
}
