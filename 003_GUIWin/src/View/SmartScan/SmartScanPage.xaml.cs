using System.Windows.Controls;

namespace GUI.Win.View.SmartScan
{
    public partial class SmartScanPage : UserControl
    {
        public SmartScanPage()
        {
            InitializeComponent();
        }
    }
}
