using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class AutoUpdate : UserControl
    {
        public AutoUpdate()
        {
            InitializeComponent();
        }
    }
}
