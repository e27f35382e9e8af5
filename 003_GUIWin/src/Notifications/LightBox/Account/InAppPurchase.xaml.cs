using System.Windows.Controls;

namespace GUI.Win.Notifications.LightBox.Account
{
    public partial class InAppPurchase : UserControl
    {
        /// <summary>
        /// No DataContext is set here, so bindings use the one inherited from the parent.
        /// </summary>
        public InAppPurchase()
        {
            InitializeComponent();
        }
    }
}
