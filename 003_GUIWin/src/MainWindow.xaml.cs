using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Branding.Desktop;
using Garleria.WPF.Model;
using GUI.Win.Notifications.LightBox.App;
using GUI.Win.ViewModel;

namespace GUI.Win
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = Config.Instance.BrandDisplayName;
        }

        private void Navigation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is not a navigation item, including a cleared one, leaves the
            // current view unchanged.
            if (((ListBox)sender).SelectedItem is NavigationItemViewModel item)
                MainWindowViewModel.Instance.CurrentView = item;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            var viewModel = MainWindowViewModel.Instance;
            // A close goes through only when the tray icon is shutting the app down. Every other
            // close is cancelled below.
            if (viewModel.TrayIcon.IsClosing)
            {
                base.OnClosing(e);
                return;
            }

            e.Cancel = true;
            var settings = SharedDesktop.Settings.Instance;
            // Until the user opts out of being asked, a confirmation light box decides. After that
            // the saved behaviour applies, and any value other than Exit just hides the window.
            if (!settings.ClientWindowClosingDoNotShowAgain)
                viewModel.CurrentLightBox = new LightBoxInfo(new CloseConfirm(true, viewModel.CloseCurrentLightBox));
            else if (settings.ClientWindowClosingBehaviour == SharedDesktop.ClientWindowClosingAction.Exit)
                viewModel.TrayIcon.CloseApp();
            else
                Hide();
        }
    }
}
