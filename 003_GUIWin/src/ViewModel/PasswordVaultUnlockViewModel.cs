using System;
using System.Windows.Controls;
using System.Windows.Input;
using Garleria.WPF;
using GetText;
using PWM;
using Utilizr.Async;
using Utilizr.Logging;
using static GetText.L;

namespace GUI.Win.ViewModel
{
    public class PasswordVaultUnlockViewModel : ParentViewModel
    {
        private readonly PasswordVaultViewModel _vm;
        private bool _isUnlocking;

        public ITranslatable Message => _i("Enter your master password to open your vault.");
        public ITranslatable UnlockText => _i("Unlock");

        public ICommand UnlockCommand { get; }

        public bool IsUnlocking
        {
            get => _isUnlocking;
            private set => SetField(ref _isUnlocking, value);
        }

        public PasswordVaultUnlockViewModel(PasswordVaultViewModel vm)
        {
            _vm = vm;
            // The command reports it cannot execute while an unlock is running, so a second unlock
            // isn't started.
            UnlockCommand = new RelayCommand(Unlock, p => !IsUnlocking);
        }

        // The parameter is the password box; the key derivation runs off the UI thread.
        private void Unlock(object parameter)
        {
            var box = (PasswordBox)parameter;
            var password = box.Password;
            // The box is cleared at once, before the result is known.
            box.Clear();
            IsUnlocking = true;
            var unlocked = false;
            AsyncHelper.BeginExecute(() => unlocked = PwdManager.Unlock(password), ar =>
            {
                try
                {
                    // An exception from Unlock is logged and counts as a failure, because unlocked
                    // stays false.
                    AsyncHelper.EndExecute(ar);
                }
                catch (Exception ex)
                {
                    Log.Exception(LogCat, ex, "Unlock");
                }
                // Back on the UI thread, the busy flag clears and the views refresh whether or not
                // the unlock worked.
                SafeInvoker.SafeInvoke(System.Windows.Application.Current?.Dispatcher, () =>
                {
                    IsUnlocking = false;
                    _vm.UpdateViews();
                    if (!unlocked)
                        _vm.ShowError(_i("The master password is not right."));
                });
            });
        }
    }
}
