using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class JunkCleaner : UserControl
    {
        /// <summary>
        /// JunkCleanerViewModel creates this lazily and sets itself as DataContext.
        /// </summary>
        public JunkCleaner()
        {
            InitializeComponent();
        }
    }
}
