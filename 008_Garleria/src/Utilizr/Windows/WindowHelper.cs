using System.Runtime.InteropServices;

namespace Utilizr.Windows
{
    public static class WindowHelper
    {
        private enum QueryUserNotificationState
        {
            NotPresent = 1,
            Busy = 2,
            RunningDirect3DFullScreen = 3,
            PresentationMode = 4,
            AcceptsNotifications = 5,
            QuietTime = 6,
            App = 7
        }

        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out QueryUserNotificationState state);

        public static bool HasDetectedFullScreenApp()
        {
            if (SHQueryUserNotificationState(out var state) != 0)
                return false;
            return state == QueryUserNotificationState.Busy
                || state == QueryUserNotificationState.RunningDirect3DFullScreen
                || state == QueryUserNotificationState.PresentationMode;
        }
    }
}
