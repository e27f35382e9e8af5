using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class IdentityProtection : UserControl
    {
        public IdentityProtection()
        {
            InitializeComponent();
        }
    }
}
