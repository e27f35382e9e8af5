using System.Windows;
using System.Windows.Controls;
using Garleria.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
	/// <summary>
	/// Interaction logic for CustomDuplicateScan.xaml
	/// </summary>
	public partial class CustomDuplicateScan : UserControl
	{
		/// <summary>
		/// Only loads its XAML and holds no state.
		/// </summary>
		public CustomDuplicateScan()
		{
			InitializeComponent();
		}
	}
}
