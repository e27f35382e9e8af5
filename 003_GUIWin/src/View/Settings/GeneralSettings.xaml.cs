using System.Windows.Controls;

namespace GUI.Win.View.Settings
{
    public partial class GeneralSettings : UserControl
    {
        public GeneralSettings()
        {
            InitializeComponent();
        }
    }
}
