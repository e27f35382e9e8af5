/*
 * Represents one host's row in the cookie viewer, holding that host's cookies and an expanded flag
 * that views can bind to. Its command raises ToggledChanged, which the viewer handles by reading
 * IsToggled to add or remove the child rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using Garleria.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
	[DebuggerDisplay("Host = {Host}, Cookie count = {Cookies.Count}")]
	public class CookieViewerGroupItem : INotifyPropertyChanged, ICookieViewerItem
	{
		public string Host { get; }
		public List<CookieViewerChildItem> Cookies { get; }
		public ICommand ToggledCommand { get; }

		private bool _isToggled;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Is this item expanded?
		/// </summary>
		public bool IsToggled
		{
			get => _isToggled;
			set
			{
				if (_isToggled == value) return;

				_isToggled = value;
				OnPropertyChanged(nameof(IsToggled));
			}
		}

		public CookieViewerGroupItem(string host, List<CookieViewerChildItem> cookies)
		{
			Host = host;
			Cookies = cookies;

			// The command leaves IsToggled unchanged, so the flag must already hold the new state
			// when the command runs.
			ToggledCommand = new RelayCommand(obj => OnToggleChanged());
		}

		public event EventHandler ToggledChanged;

		protected virtual void OnToggleChanged()
		{
			ToggledChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var propertyName in propertyNames)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
