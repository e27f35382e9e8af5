using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class DuplicatesConfirm : UserControl
    {
        public DuplicatesConfirm()
        {
            InitializeComponent();
        }
    }
}
