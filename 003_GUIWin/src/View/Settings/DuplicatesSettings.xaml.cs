using System.Windows.Controls;

namespace GUI.Win.View.Settings
{
    public partial class DuplicatesSettings : UserControl
    {
        public DuplicatesSettings()
        {
            InitializeComponent();
        }
    }
}
