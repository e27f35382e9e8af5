using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class Browsers : UserControl
    {
        /// <summary>
        /// BrowsersViewModel creates this lazily and sets itself as DataContext.
        /// </summary>
        public Browsers()
        {
            InitializeComponent();
        }
    }
}
