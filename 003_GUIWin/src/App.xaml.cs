using System.Diagnostics;
using System.Threading;
using System.Windows;
using Branding.Desktop;
using Engine.Win;
using Engine.Win.ipc;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.UrlBlock;
using GetText;
using GUI.Win.Util.Mutexes;
using GUI.Win.ViewModel;
using Utilizr.Logging;

namespace GUI.Win
{
    public partial class App : Application
    {
        private const string LOG_CAT = "App";

        private static Mutex _singleInstance;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _singleInstance = new Mutex(true, Config.Instance.BrandName + "_" + nameof(App), out bool firstInstance);
            if (!firstInstance)
            {
                // The running instance brings its window forward.
                ShowApp.Set();
                Shutdown();
                return;
            }

            // The service glues its flags to the quoted path, so they are looked for in the whole
            // command line.
            var args = string.Join(" ", e.Args);
            bool forStartup = args.Contains(ho.Strings.SERVICE_LAUNCH_ARGSTARTUP.Trim());
            bool forPostUpdate = args.Contains(ho.Strings.SERVICE_LAUNCH_ARGPOSTUPDATE.Trim());
            bool hideLaunch = args.Contains(ho.Strings.SERVICE_LAUNCH_ARGHIDELAUNCH.Trim());
            Log.Info(LOG_CAT, $"Starting (startup: {forStartup}, post update: {forPostUpdate}, hidden: {hideLaunch})");

            var viewModel = MainWindowViewModel.Instance;
            // The service sends real-time detections and cloud lookups to the app once it has
            // said who it is.
            IpcClients.Invoke<IAntivirusService>(av => av.Wrapper().SetIdentity(Process.GetCurrentProcess().Id), null, false);
            // Connecting registers the app for the web shield's blocked and warned sites.
            IpcClients.Invoke<IUrlBlockerService>(s => { }, null, false);
            MainWindow = new MainWindow { DataContext = viewModel };
            if (!forStartup && !hideLaunch)
                MainWindow.Show();

            // A toast needs the tray icon, which is made after the app is up.
            if (forPostUpdate)
                viewModel.TrayIcon.Created += (s, a) => SSApp.AppState.NotificationManager.ShowAdHocNotification(
                    L._i("{0} has been updated to version {1}", () => L.args(Config.Instance.BrandDisplayName, SSApp.VERSION_STRING)), "post-update");

            viewModel.SetAppReady();
        }
    }
}
