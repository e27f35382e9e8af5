using System.Windows.Controls;

namespace GUI.Win.View
{
    public partial class Applications : UserControl
    {
        /// <summary>
        /// ApplicationsViewModel creates this lazily and sets itself as DataContext.
        /// </summary>
        public Applications()
        {
            InitializeComponent();
        }
    }
}
