using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class DuplicatesAutoSelect : UserControl
    {
        public DuplicatesAutoSelect()
        {
            InitializeComponent();
        }
    }
}
