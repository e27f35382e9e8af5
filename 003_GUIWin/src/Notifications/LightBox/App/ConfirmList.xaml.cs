/*
 * Presents a confirmation with a header, a message, a list of item strings, and confirm and cancel
 * buttons, all supplied by the owner through settable properties after construction. Each setter
 * raises PropertyChanged only when the new value differs by Equals, and the constructor just loads
 * the XAML and binds the layout to itself. The control does not watch the locale itself; the owner
 * calls InvalidateLocale to re-announce the four texts.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using Garleria.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
	/// <summary>
	/// Interaction logic for ConfirmList.xaml
	/// </summary>
	public partial class ConfirmList : UserControl, INotifyPropertyChanged
	{
		private List<string> _confirmItems;
		private ITranslatable _headerText;
		private ITranslatable _messageText;
		private ITranslatable _confirmButtonText;
		private ITranslatable _cancelButtonText;
		private ICommand _confirmCommand;
		private ICommand _cancelCommand;
		private bool _resetScrollViewer;

		public event PropertyChangedEventHandler PropertyChanged;

		public List<string> ConfirmItems
		{
			get => _confirmItems; set
			{
				// List equality here is by reference: assigning a new list with the same strings
				// still notifies, while adding to the current list raises nothing.
				if (Equals(ConfirmItems, value)) return;

				_confirmItems = value;
				OnPropertyChanged(nameof(ConfirmItems));
			}
		}

		public ITranslatable HeaderText
		{
			get => _headerText;
			set
			{
				if (Equals(_headerText, value)) return;

				_headerText = value;
				OnPropertyChanged(nameof(HeaderText));
			}
		}

		public ITranslatable MessageText
		{
			get => _messageText;
			set
			{
				if (Equals(_messageText, value)) return;

				_messageText = value;
				OnPropertyChanged(nameof(MessageText));
			}
		}

		public ITranslatable ConfirmButtonText
		{
			get => _confirmButtonText;
			set
			{
				if (Equals(_confirmButtonText, value)) return;

				_confirmButtonText = value;
				OnPropertyChanged(nameof(ConfirmButtonText));
			}
		}

		public ITranslatable CancelButtonText
		{
			get => _cancelButtonText;
			set
			{
				if (Equals(_cancelButtonText, value)) return;

				_cancelButtonText = value;
				OnPropertyChanged(nameof(CancelButtonText));
			}
		}

		public ICommand ConfirmCommand
		{
			get => _confirmCommand;
			set
			{
				if (Equals(_confirmCommand, value)) return;

				_confirmCommand = value;
				OnPropertyChanged(nameof(ConfirmCommand));
			}
		}

		public ICommand CancelCommand
		{
			get => _cancelCommand;
			set
			{
				if (Equals(_cancelCommand, value)) return;

				_cancelCommand = value;
				OnPropertyChanged(nameof(CancelCommand));
			}
		}

		/// <summary>
		/// Notifies only on a real change, so setting true twice raises one event; re-triggering
		/// needs a false and then a true.
		/// </summary>
		public bool ResetScrollViewer
		{
			get => _resetScrollViewer;
			set
			{
				if (_resetScrollViewer == value) return;

				_resetScrollViewer = value;
				OnPropertyChanged(nameof(ResetScrollViewer));
			}
		}
		/// <summary>
		/// Handles Xaml setup
		/// </summary>
		public ConfirmList()
		{
			InitializeComponent();
			LayoutRoot.DataContext = this;
		}

		/// <summary>
		/// ConfirmItems is left out, so the item strings are not refreshed on a locale change.
		/// </summary>
		public void InvalidateLocale()
		{
			OnPropertyChanged(nameof(HeaderText), nameof(MessageText), nameof(ConfirmButtonText), nameof(CancelButtonText));
		}

		/// <summary>
		/// Raises one PropertyChanged event per name, in the order given.
		/// </summary>
		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var propertyName in propertyNames)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
