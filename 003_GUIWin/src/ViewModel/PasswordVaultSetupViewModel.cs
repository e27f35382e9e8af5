using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Garleria.WPF;
using GetText;
using GUI.Win.Util;
using PWM;
using Utilizr.Logging;
using static GetText.L;

namespace GUI.Win.ViewModel
{
    public class PasswordVaultSetupViewModel : ParentViewModel
    {
        private const int MIN_PASSWORD_LENGTH = 8;

        private readonly PasswordVaultViewModel _vm;
        private bool _showingForm;

        public ITranslatable Message => _i("Keep your passwords in one place, encrypted with a master password only you know.");
        public ITranslatable GetStartedText => _i("Get started");
        public ITranslatable CreateText => _i("Create vault");

        public ICommand GetStartedCommand { get; }
        public ICommand CreateCommand { get; }

        /// <summary>
        /// Read live from PwdManager. Nothing here raises a change notice for it.
        /// </summary>
        public bool SetupComplete => PwdManager.IsMasterPasswordConfigured;

        public bool ShowingForm
        {
            get => _showingForm;
            private set => SetField(ref _showingForm, value);
        }

        public PasswordVaultSetupViewModel(PasswordVaultViewModel vm)
        {
            _vm = vm;
            GetStartedCommand = new RelayCommand(p => GetStarted());
            CreateCommand = new RelayCommand(Create);
        }

        private void GetStarted()
        {
            // The restriction check comes first. Without the add-on, the upgrade offer shows
            // instead of the form.
            if (!UserEnvironment.CanPreformRestrictionCheck(_vm))
                return;
            if (!_vm.HasAddon)
            {
                _vm.ShowPremiumFeatureUpgradeLightBox(null);
                return;
            }
            ShowingForm = true;
        }

        // The parameter is the panel holding the password box and its confirmation.
        private void Create(object parameter)
        {
            // The panel must hold at least two PasswordBoxes: first the password, then its
            // confirmation. With fewer, the indexing throws.
            var boxes = ((Panel)parameter).Children.OfType<PasswordBox>().ToList();
            var password = boxes[0].Password;
            // Length is checked before the match, so a short password reports length even when the
            // two differ. For example, 7 characters is refused and 8 is accepted.
            if (password.Length < MIN_PASSWORD_LENGTH)
            {
                _vm.ShowError(_i("The master password needs at least {0} characters.", () => args(MIN_PASSWORD_LENGTH)));
                return;
            }
            if (password != boxes[1].Password)
            {
                _vm.ShowError(_i("The passwords do not match."));
                return;
            }

            try
            {
                PwdManager.SetMasterPassword(password);
                // The boxes are cleared only after the master password is set. On failure they
                // keep their contents.
                boxes.ForEach(b => b.Clear());
                ShowingForm = false;
            }
            catch (Exception ex)
            {
                Log.Exception(LogCat, ex, "SetMasterPassword");
                _vm.ShowError(_i("The vault could not be created."));
            }
        }
    }
}
