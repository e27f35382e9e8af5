/*
 * Shows a generic two-button confirmation whose title, message, button labels, colours and actions
 * all come from the caller. Each action is wrapped in a command that invokes it, and a null action
 * leaves its button doing nothing. Values are fixed at construction, so the only later change
 * notification comes from the locale listener, which re-announces the four texts so bindings
 * re-read them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using GUI.Win.Util;
using Garleria.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
	/// <summary>
	/// Interaction logic for Confirm.xaml
	/// </summary>
	public partial class Confirm : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public ITranslatable Title { get; }
		public ITranslatable Message { get; }
		public ITranslatable AffirmButtonText { get; }
		public ICommand AffirmButtonCommand { get; }
		public ITranslatable NegativeButtonText { get; }
		public ICommand NegativeButtonCommand { get; }
		public ConfirmButtonColour AffirmButtonColour { get; }
		public ConfirmButtonColour NegativeButtonColour { get; }

		/// <summary>
		/// Unless other colours are given, the affirm button is Blue and the negative button is
		/// Green.
		/// </summary>
		public Confirm(ITranslatable title, ITranslatable message,
					ITranslatable affirmButtonText, ITranslatable negativeButtonText,
					Action affirmAction, Action negativeAction,
					ConfirmButtonColour affirmButtonColour = ConfirmButtonColour.Blue,
					ConfirmButtonColour negativeButtonColour = ConfirmButtonColour.Green
			)
		{
			InitializeComponent();

			Title = title;
			Message = message;
			AffirmButtonText = affirmButtonText;
			NegativeButtonText = negativeButtonText;
			AffirmButtonCommand = new RelayCommand(_ => affirmAction?.Invoke());
			NegativeButtonCommand = new RelayCommand(_ => negativeAction?.Invoke());
			AffirmButtonColour = affirmButtonColour;
			NegativeButtonColour = negativeButtonColour;
			// Set after every property is assigned, because the get-only properties never raise
			// PropertyChanged.
			LayoutRoot.DataContext = this;

			this.ListenForLocaleChanges((s, e) => OnPropertyChanged(nameof(Title), nameof(Message), nameof(AffirmButtonText), nameof(NegativeButtonText)));
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var propertyName in propertyNames)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
