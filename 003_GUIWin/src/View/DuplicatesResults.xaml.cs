using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GUI.Win.ViewModel;
using SystemToolsWindows.DuplicateFiles;

namespace GUI.Win.View
{
    public partial class DuplicatesResults : UserControl
    {
        public DuplicatesResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicks whose DataContext is not a duplicate group are ignored.
        /// </summary>
        private void Group_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as WinFileDuplicateGroup)?.ToggleGroup();
        }

        /// <summary>
        /// Arrow keys and Space on a result row go to the view model with that row. Only these keys
        /// are marked handled; all others keep the list's default behaviour.
        /// </summary>
        private void Results_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = DataContext as DuplicatesViewModel;
            var item = e.OriginalSource as ListViewItem;
            if (viewModel == null || item == null)
                return;
            ICommand command = null;
            switch (e.Key)
            {
                case Key.Left: command = viewModel.ResultItemLeftArrowCommand; break;
                case Key.Right: command = viewModel.ResultItemRightArrowCommand; break;
                case Key.Up: command = viewModel.ResultItemUpArrowCommand; break;
                case Key.Down: command = viewModel.ResultItemDownArrowCommand; break;
                case Key.Space: command = viewModel.ResultItemCheckCommand; break;
            }
            if (command == null)
                return;
            command.Execute(item);
            e.Handled = true;
        }
    }
}
