using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class StartupManager : UserControl
    {
        public StartupManager()
        {
            InitializeComponent();
        }
    }
}
