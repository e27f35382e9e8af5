using System.Windows.Controls;

namespace GUI.Win.View.PasswordManager
{
    public partial class MainView : UserControl
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
