using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Garleria.WPF;
using GetText;
using PasswordManager;
using PWM;
using Utilizr.Logging;
using static GetText.L;

namespace GUI.Win.ViewModel
{
    /// <summary>
    /// Shows the vault entries and the form for a new one. Changes go through PwdManager, and this
    /// collection only mirrors them.
    /// </summary>
    public class PasswordVaultListViewModel : ParentViewModel
    {
        private readonly PasswordVaultViewModel _vm;
        private VaultEntry _newEntry = new VaultEntry();

        public ObservableCollection<VaultEntry> Entries { get; } = new ObservableCollection<VaultEntry>();

        // Typing into the new entry marks unsaved changes, which can hold the auto-lock off.
        public string NewTitle { get => _newEntry.Title; set { _newEntry.Title = value; _vm.DirtyFlag = true; } }
        public string NewUrl { get => _newEntry.Url; set { _newEntry.Url = value; _vm.DirtyFlag = true; } }
        public string NewUserName { get => _newEntry.UserName; set { _newEntry.UserName = value; _vm.DirtyFlag = true; } }
        public string NewPassword { get => _newEntry.Password; set { _newEntry.Password = value; _vm.DirtyFlag = true; } }

        public ITranslatable AddText => _i("Add");
        public ITranslatable LockText => _i("Lock");

        public ICommand AddCommand { get; }
        public ICommand LockCommand { get; }

        public PasswordVaultListViewModel(PasswordVaultViewModel vm)
        {
            _vm = vm;
            AddCommand = new RelayCommand(p => Add());
            LockCommand = new RelayCommand(p => PwdManager.Lock());
        }

        private void Add()
        {
            // An entry needs a title or a URL. Whitespace only counts as empty, and then nothing
            // happens.
            if (string.IsNullOrWhiteSpace(NewTitle) && string.IsNullOrWhiteSpace(NewUrl))
                return;
            try
            {
                // The store is updated first. The list and the form change only if that succeeds,
                // so a failure keeps the typed values for another try.
                PwdManager.AddEntry(_newEntry);
                Entries.Add(_newEntry);
                ClearNewEntry();
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "AddEntry");
                _vm.ShowError(_i("The entry could not be saved."));
            }
        }

        public void ClearAll()
        {
            // Marshalled to the dispatcher so callers on other threads can clear the bound
            // collection.
            SafeInvoker.SafeInvoke(System.Windows.Application.Current?.Dispatcher, () =>
            {
                Entries.Clear();
                ClearNewEntry();
            });
        }

        private void ClearNewEntry()
        {
            // A fresh instance is required, because the previous object is now held in Entries.
            _newEntry = new VaultEntry();
            // The form is empty again, so there are no unsaved changes left.
            _vm.DirtyFlag = false;
            OnPropertyChanged(nameof(NewTitle), nameof(NewUrl), nameof(NewUserName), nameof(NewPassword));
        }

        public void ReloadAll()
        {
            // Entries are read on the calling thread. Only the collection update runs on the
            // dispatcher.
            var entries = PwdManager.Entries;
            SafeInvoker.SafeInvoke(System.Windows.Application.Current?.Dispatcher, () =>
            {
                Entries.Clear();
                entries.ForEach(Entries.Add);
            });
        }
    }
}
