using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class FriendsAndFamily : UserControl
    {
        public FriendsAndFamily()
        {
            InitializeComponent();
        }
    }
}
