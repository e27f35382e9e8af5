using System.Windows;
using Garleria.WPF;
using GUI.Win.ViewModel;

namespace GUI.Win.View
{
    public partial class ApcCallback : Window
    {
        private bool _closed;

        public ApcCallback(ApcCallbackViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Closed += (s, e) => _closed = true;
            // The view model closes itself a minute after the scan, from a worker thread.
            viewModel.Close += (s, e) => Dispatcher.SafeInvoke(() =>
            {
                if (!_closed)
                    Close();
            });
        }
    }
}
