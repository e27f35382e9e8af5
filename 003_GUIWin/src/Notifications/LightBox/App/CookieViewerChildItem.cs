/*
 * Holds one cookie name, shown as a row beneath its host group in the viewer.
 */
using System.Diagnostics;

namespace GUI.Win.Notifications.LightBox.App
{
	[DebuggerDisplay("Cookie Name = {Name}")]
	public class CookieViewerChildItem : ICookieViewerItem
	{
		public string Name { get; }

		public CookieViewerChildItem(string name)
		{
			Name = name;
		}
	}
}
