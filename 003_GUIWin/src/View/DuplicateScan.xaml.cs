using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class DuplicateScan : UserControl
    {
        public DuplicateScan()
        {
            InitializeComponent();
        }
    }
}
