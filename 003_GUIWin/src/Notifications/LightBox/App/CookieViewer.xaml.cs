/*
 * Lists a browser's cookies grouped by host in one flat collection that the view shows as an
 * expandable list. The constructor builds one group item per host and subscribes to each group's
 * toggle event. Expanding a group inserts its child items directly after it, and collapsing
 * removes them again. Header, description and button texts are re-announced on locale changes, and
 * the save button runs the caller's command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using GUI.Win.Util;
using SystemToolsWindows.WebData;
using SystemToolsWindows.WebData.Implementation;
using Utilizr.Extensions;

namespace GUI.Win.Notifications.LightBox.App
{
	/// <summary>
	/// A generic cookie viewer
	/// </summary>
	public partial class CookieViewer : UserControl, INotifyPropertyChanged
	{
		private readonly Browser _browser;
		private readonly IList<CookieInfo> _cookies;
		public event PropertyChangedEventHandler PropertyChanged;
		public ObservableCollection<ICookieViewerItem> Cookies { get; }
		public ITranslatable HeaderText { get; }
		public ITranslatable DescriptionText { get; }
		public ITranslatable ButtonText { get; }
		public ICommand ButtonCommand { get; }

		/// <summary>
		/// Shows the cookies to the user in a collapsible list using GetText for translation
		/// </summary>
		public CookieViewer(Browser webBrowser, IList<CookieInfo> cookieInfos, ICommand buttonCommand, ITranslatable descriptionText = null)
		{
			InitializeComponent();

			_browser = webBrowser;
			_cookies = cookieInfos;
			HeaderText = GetText.L._i(SystemToolsWindowsStrings.WindowPamCookieHeader, () => L.args(webBrowser.ToFriendlyName().Translation));
			// A null descriptionText falls back to the default description naming the browser.
			DescriptionText = descriptionText ?? GetText.L._i(SystemToolsWindowsStrings.WindowPamCookieDescription, () => L.args(webBrowser.ToFriendlyName().Translation));
			ButtonText = GetText.L._i(SystemToolsWindowsStrings.ButtonSave);
			ButtonCommand = buttonCommand;

			this.ListenForLocaleChanges((s, e) => OnPropertyChanged(nameof(HeaderText), nameof(DescriptionText), nameof(ButtonText)));

			// Hosts are trimmed of leading and trailing dots and slashes before grouping, so
			// ".example.com" and "example.com/" share one group. Groups are ordered by cookie
			// count, largest first, then by host name.
			var groupedCookies = _cookies.GroupBy(p => p.Host.TrimStart('.', '/').TrimEnd('.', '/')).Select(p => new CookieViewerGroupItem(p.Key, p.Select(q => new CookieViewerChildItem(q.Name)).ToList()))
				.OrderByDescending(p => p.Cookies.Count).ThenBy(p => p.Host);
			Cookies = new ObservableCollection<ICookieViewerItem>();
			Cookies.AddRange(groupedCookies.Cast<ICookieViewerItem>());
			// The cast holds because at this point the collection contains only group items.
			foreach (var cookie in Cookies)
				((CookieViewerGroupItem)cookie).ToggledChanged += Cookie_ToggledChanged;
			LayoutRoot.DataContext = this;
		}

		private void Cookie_ToggledChanged(object sender, EventArgs e)
		{
			var cookie = sender as CookieViewerGroupItem;
			if (cookie == null)
				return;

			int hostIndex = Cookies.IndexOf(cookie);
			if (hostIndex < 0)
				return;

			// Children sit right after their group row: expanding group A, which has two cookies
			// and sits at index 0 in [A, B], gives [A, a1, a2, B].
			int cookieIndex = hostIndex + 1; //(Start after the head item)
			if (cookie.IsToggled)
			{
				if (cookieIndex <= Cookies.Count)
					Cookies.InsertRange(cookieIndex, cookie.Cookies.Cast<ICookieViewerItem>());
			}
			else
			{
				// Collapsing removes the item at the same index once per child, so [A, a1, a2, B]
				// returns to [A, B].
				for (var i = 0; i < cookie.Cookies.Count(); i++)
				{
					if (Cookies.Count > cookieIndex)
						Cookies.RemoveAt(cookieIndex);
				}
			}
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var propertyName in propertyNames)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
