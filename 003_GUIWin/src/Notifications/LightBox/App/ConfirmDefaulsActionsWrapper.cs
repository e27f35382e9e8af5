using System.ComponentModel;
using GetText;
using SharedDesktop;

namespace GUI.Win.Notifications.LightBox.App
{
	/// <summary>
	/// Wrapper for UI's default confirm action for the client's window closing action.
	/// </summary>
	public class ConfirmDefaulsActionsWrapper : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The <see cref="ClientWindowClosingAction"/> for this default action.
		/// </summary>
		public ClientWindowClosingAction Action { get; }

		/// <summary>
		/// The text for <see cref="Action"/>.
		/// </summary>
		public ITranslatable ActionText { get; }

		/// <summary>
		/// Pairs a closing action with its label for the combo. Action is the combo's
		/// SelectedValuePath.
		/// </summary>
		public ConfirmDefaulsActionsWrapper(ClientWindowClosingAction action, ITranslatable actionText)
		{
			Action = action;
			ActionText = actionText;
		}

		/// <summary>
		/// The label instance is unchanged after a locale change, so raising ActionText makes the
		/// combo re-read its Translation.
		/// </summary>
		public void InvalidateLocale()
		{
			OnPropertyChanged(nameof(ActionText));
		}

		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (var propertyName in propertyNames)
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
