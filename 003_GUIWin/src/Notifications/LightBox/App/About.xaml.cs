using System.Windows.Controls;
using Branding.Desktop;
using Engine.Win;
using GetText;

namespace GUI.Win.Notifications.LightBox.App
{
    public partial class About : UserControl
    {
        /// <summary>
        /// Brand name is supplied through a callback when the text is built.
        /// </summary>
        public ITranslatable Title { get; } = L._i("About {0}", () => L.args(Config.Instance.BrandDisplayName));

        public ITranslatable Version { get; } = L._i("Version {0}", () => L.args(SSApp.VERSION_STRING));

        public About()
        {
            InitializeComponent();
            // LayoutRoot exists only after InitializeComponent.
            LayoutRoot.DataContext = this;
        }
    }
}
