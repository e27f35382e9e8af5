using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class DuplicateRemoval : UserControl
    {
        public DuplicateRemoval()
        {
            InitializeComponent();
        }
    }
}
