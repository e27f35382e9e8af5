using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class StartupManagerResults : UserControl
    {
        public StartupManagerResults()
        {
            InitializeComponent();
        }
    }
}
