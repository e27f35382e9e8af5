/*
 * Asks the user whether closing the client window should hide its interface or exit the app, and
 * can remember that choice. The constructor seeds the selection from fixed defaults or from
 * Settings, then binds the layout to itself. The confirm command either hides the main window or
 * closes the app, depending on SelectedAction, and writes both options back to Settings. Cancel
 * only runs the supplied close callback and saves nothing. Title, Message and ButtonText are
 * derived from SelectedAction, so its setter re-announces all three.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GetText;
using GUI.Win.Util;
using Utilizr;
using SharedDesktop;
using Branding.Desktop;
using GUI.Win.ViewModel;
using Garleria.WPF;

namespace GUI.Win.Notifications.LightBox.App
{
	/// <summary>
	/// Interaction logic for CloseConfirm.xaml
	/// </summary>
	public partial class CloseConfirm : UserControl, INotifyPropertyChanged
	{
		private ClientWindowClosingAction _selectedAction;
		private bool _doNotPromptAgain;
		private readonly Action _closeAction;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Any value other than Hide, such as Exit, selects the exit wording; Message and
		/// ButtonText follow the same rule.
		/// </summary>
		public ITranslatable Title => SelectedAction != ClientWindowClosingAction.Hide ? L._i(SharedDesktopStrings.ExitAppConfirmationTitle) : L._i(SharedDesktopStrings.HideUserInterfaceConfirmationTitle);

		public ITranslatable Message => SelectedAction != ClientWindowClosingAction.Hide ? L._i(SharedDesktopStrings.ExitAppConfirmationMessage, () => L.args(Loadable<Config>.Instance.BrandDisplayName)) : L._i(SharedDesktopStrings.HideUserInterfaceMessage, () => L.args(Loadable<Config>.Instance.BrandDisplayName));

		public ITranslatable ButtonText => SelectedAction != ClientWindowClosingAction.Hide ? L._i(SharedDesktopStrings.Exit) : L._i(SharedDesktopStrings.Hide);

		public ICommand ButtonCommand { get; }

		public ICommand CancelButtonCommand { get; }

		public List<ConfirmDefaulsActionsWrapper> Actions { get; }

		public ClientWindowClosingAction SelectedAction
		{
			get => _selectedAction;
			set
			{
				if (_selectedAction == value) return;

				_selectedAction = value;
				OnPropertyChanged(nameof(SelectedAction), nameof(Title), nameof(Message), nameof(ButtonText));
			}
		}

		public bool DoNotPromptAgain
		{
			get => _doNotPromptAgain;
			set
			{
				if (_doNotPromptAgain == value) return;

				_doNotPromptAgain = value;
				OnPropertyChanged(nameof(DoNotPromptAgain));
			}
		}

		public bool ShowPromptOptions { get; }

		public ITranslatable CancelButtonText { get; } = L._i(SharedDesktopStrings.Cancel);
		public ITranslatable CheckBoxText { get; } = L._i(SharedDesktopStrings.UseMyselectionAlways);

		public CloseConfirm(bool showPromptOptions, Action closeAction)
		{
			_closeAction = closeAction;

			ShowPromptOptions = showPromptOptions;

			InitializeComponent();

			// Actions raises no change notification, so it is filled before LayoutRoot.DataContext
			// is set, and the binding reads it once.
			Actions = new List<ConfirmDefaulsActionsWrapper>
			{
				new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Hide, L._i(SharedDesktopStrings.ClientClosingUiActionHide)),
				new ConfirmDefaulsActionsWrapper(ClientWindowClosingAction.Exit, L._i(SharedDesktopStrings.ClientClosingUiActionExit, () => L.args(Loadable<Config>.Instance.BrandDisplayName)))
			};

			// When prompt options are shown, the defaults are Hide with the checkbox ticked;
			// otherwise the last saved choice and checkbox state are restored.
			if (showPromptOptions)
			{
				DoNotPromptAgain = true;
				SelectedAction = ClientWindowClosingAction.Hide;
			}
			else
			{
				DoNotPromptAgain = Settings.Instance.ClientWindowClosingDoNotShowAgain;
				SelectedAction = Settings.Instance.ClientWindowClosingBehaviour;
			}

			ButtonCommand = new RelayCommand(HideOrExit);
			CancelButtonCommand = new RelayCommand(Cancel);
			LayoutRoot.DataContext = this;

			// On a locale change the texts are re-announced so bindings re-read them, and each
			// action wrapper does the same for its own label.
			this.ListenForLocaleChanges((s, e) =>
			{
				OnPropertyChanged(nameof(Title), nameof(Message), nameof(ButtonText), nameof(CancelButtonText), nameof(CheckBoxText));
				Actions.ForEach(i => i.InvalidateLocale());
			});
		}

		private void HideOrExit(object parameter = null)
		{
			// Hide saves asynchronously after hiding the window and running the close callback; a
			// value that is neither Hide nor Exit does nothing.
			if (SelectedAction == ClientWindowClosingAction.Hide)
			{
				Application.Current.MainWindow.Visibility = Visibility.Hidden;
				_closeAction?.Invoke();
				SaveOptions();
			}
			else if (SelectedAction == ClientWindowClosingAction.Exit)
			{
				// Saved synchronously so the write completes before CloseApp is called.
				SaveOptions(false);
				MainWindowViewModel.Instance.TrayIcon.CloseApp();
			}
		}

		private void Cancel(object parameter = null)
		{
			_closeAction?.Invoke();
		}

		/// <summary>
		/// Copies both options into Settings before persisting them; Cancel never reaches here, so
		/// dismissing the prompt leaves the earlier settings unchanged.
		/// </summary>
		private void SaveOptions(bool saveAsync = true)
		{
			Settings.Instance.ClientWindowClosingDoNotShowAgain = DoNotPromptAgain;
			Settings.Instance.ClientWindowClosingBehaviour = SelectedAction;

			if (saveAsync)
				Settings.SaveInstanceAsync();
			else
				Settings.SaveInstance();
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var propertyName in propertyNames)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
