using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garleria.WPF.Model;

namespace GUI.Win.View
{
    public partial class LightBoxHost : UserControl
    {
        public LightBoxHost()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is LightBoxInfo lightBox)
                lightBox.Show = false;
        }

        /// <summary>
        /// A background click closes the box only when CloseOnBackgroundClick is set.
        /// </summary>
        private void Background_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is LightBoxInfo lightBox && lightBox.CloseOnBackgroundClick)
                lightBox.Show = false;
        }

        /// <summary>
        /// Marking clicks on the box as handled stops them bubbling up to the background handler.
        /// </summary>
        private void Box_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
