using Engine.Win;
using GetText;
using SharedDesktop.Notifications.EventArgs;

namespace GUI.Win.Util
{
    public class NotificationHelper
    {
        private static NotificationHelper _instance;
        public static NotificationHelper Instance => _instance ?? (_instance = new NotificationHelper());

        /// <summary>
        /// The last constructor argument is true only for errors. Every notification sent through
        /// here sets UserInitiatedOverrideSilent.
        /// </summary>
        private static void Show(string key, NotificationType type, ITranslatable title, ITranslatable text)
        {
            // The key string is fixed per kind of message, so repeats of one message share a key.
            SSApp.AppState.NotificationManager.ShowNotification(new DefaultNotificationEventArgs(key, type, title, text, type == NotificationType.Error)
            {
                UserInitiatedOverrideSilent = true
            });
        }

        public void ShowGeneratedTroubleshootingData(string fileName)
        {
            Show("troubleshooting-data", NotificationType.Info, L._i("Troubleshooting data"),
                L._i("{0} has been saved to your desktop.", () => L.args(fileName)));
        }

        public void FailedToGenerateTroubleshootingData()
        {
            Show("troubleshooting-data-failed", NotificationType.Error, L._i("Troubleshooting data"),
                L._i("The troubleshooting data could not be saved."));
        }

        public void ShowDecompressedFiles(string logDirectory)
        {
            Show("decompress-logs", NotificationType.Info, L._i("Decompress logs"),
                L._i("The logs have been decompressed in {0}", () => L.args(logDirectory)));
        }

        /// <summary>
        /// This does not go through Show: it uses the PwdVault type, passes false and leaves
        /// UserInitiatedOverrideSilent unset. Only the text depends on unsavedChanges.
        /// </summary>
        public void PwdVaultLockWarning(bool unsavedChanges)
        {
            SSApp.AppState.NotificationManager.ShowNotification(new DefaultNotificationEventArgs("pwd-vault-auto-lock", NotificationType.PwdVault,
                L._i("Password Vault"), unsavedChanges
                    ? L._i("Your vault will lock soon because it has not been used. Unsaved changes will be lost.")
                    : L._i("Your vault will lock soon because it has not been used."), false));
        }

        public void FailedDecompressedFiles()
        {
            Show("decompress-logs-failed", NotificationType.Error, L._i("Decompress logs"),
                L._i("The logs could not be decompressed."));
        }
    }
}
