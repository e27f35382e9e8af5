/*
 * Drives an update-progress dialog. The constructor starts it in a checking state with a timed
 * progress estimate and subscribes to the shared service-callback singleton. Each callback then
 * sets the busy flags, message, button text and outcome flags. Icon, IsCheckingOrDoingUpdate,
 * IsButtonEnabled and the lightbox close button are all derived from those flags. The handlers
 * stay attached until Dispose removes them.
 */
using System;
using System.Windows.Input;
using Branding.Desktop;
using GetText;
using GUI.Win.Util;
using Utilizr;
using Utilizr.Logging;
using Utilizr.Util;
using Garleria.WPF;
using Engine.Win.ipc.SSApp;
using SharedDesktop;
using SharedDesktop.SoftwareUpdate;
using Garleria.WPF.Model;

namespace GUI.Win.ViewModel
{
    public class AutoUpdateViewModel : ParentViewModel, IDisposable
    {
        /// <summary>
        /// Written both by the estimator's PercentChanged handler and by UpdateStatusChanged, so
        /// whichever writes last sets the shown value.
        /// </summary>
        private double _percentComplete;
        private bool _hasUpdateSucceeded;
        private bool _hasUpdateFailed;

        private bool _isCheckingForUpdates;
        private bool _isDoingUpdate;

        private ITranslatable _messageText;
        private ITranslatable _buttonText;
        public double PercentComplete
        {
            get { return _percentComplete; }
            set
            {
                // The equality guard skips notifications for repeated values, which matters
                // because status callbacks may report the same progress more than once.
                if (_percentComplete == value) return;
                _percentComplete = value;
                OnPropertyChanged(nameof(PercentComplete));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(IsCheckingOrDoingUpdate));
            }
        }

        public bool HasUpdateSucceeded
        {
            get { return _hasUpdateSucceeded; }
            set
            {
                if (_hasUpdateSucceeded == value) return;
                _hasUpdateSucceeded = value;
                OnPropertyChanged(nameof(HasUpdateSucceeded));
                OnPropertyChanged(nameof(IsCheckingOrDoingUpdate));
                OnPropertyChanged(nameof(Icon));
            }
        }

        public bool HasUpdateFailed
        {
            get { return _hasUpdateFailed; }
            set
            {
                if (_hasUpdateFailed == value) return;
                _hasUpdateFailed = value;
                OnPropertyChanged(nameof(IsCheckingOrDoingUpdate));
                OnPropertyChanged(nameof(HasUpdateFailed));
                OnPropertyChanged(nameof(Icon));
            }
        }

        public bool IsCheckingForUpdates
        {
            get { return _isCheckingForUpdates; }
            set
            {
                // There is no equality guard here, so every assignment raises all three
                // notifications and re-applies the lightbox close state, even when the value is
                // unchanged.
                _isCheckingForUpdates = value;
                OnPropertyChanged(nameof(IsCheckingForUpdates), nameof(IsCheckingOrDoingUpdate), nameof(IsButtonEnabled));
                UpdateLightBoxCloseButton();
            }
        }

        public bool IsDoingUpdate
        {
            get { return _isDoingUpdate; }
            set
            {
                _isDoingUpdate = value;
                OnPropertyChanged(nameof(IsDoingUpdate), nameof(IsCheckingOrDoingUpdate), nameof(IsButtonEnabled));
                UpdateLightBoxCloseButton();
            }
        }

        /// <summary>
        /// Failure is checked first, so if both outcome flags are true the icon is "failure"; while
        /// neither is set it stays "loading".
        /// </summary>
        public string Icon
        {
            get
            {
                if (HasUpdateFailed)
                    return "failure";
                if (HasUpdateSucceeded)
                    return "success";
                return "loading";
            }
        }

        public ITranslatable MessageText
        {

            get { return _messageText; }
            set
            {
                // The static Equals handles null on either side, so clearing the text to null does
                // not throw.
                if (Equals(_messageText, value)) return;
                _messageText = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }

        public ITranslatable ButtonText
        {
            get { return _buttonText; }
            set
            {
                if (Equals(_buttonText, value)) return;
                _buttonText = value;
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public bool IsCheckingOrDoingUpdate => IsCheckingForUpdates || IsDoingUpdate;
        public ICommand ButtonCommand { get; }
        public ITranslatable Title { get; } = L._("Upgrade");
        public bool UserInitiated { get; }
        /// <summary>
        /// This is the exact negation of IsCheckingOrDoingUpdate, and it is the same test that
        /// UpdateLightBoxCloseButton uses for HasClose.
        /// </summary>
        public bool IsButtonEnabled => !IsCheckingForUpdates && !IsDoingUpdate;
        /// <summary>
        /// This is read fresh from the settings on every get, which is why LocaleChanged re-raises
        /// it.
        /// </summary>
        public string Stream => Loadable<SharedDesktop.Settings>.Instance.ReleaseStream;

        private readonly Action _closeAction;
        private readonly SSProgressEstimator _progressEstimator;
        /// <summary>
        /// Stays null until UpdateLightBoxCloseButton(lbi) is called, so flag changes before then
        /// do not touch any lightbox.
        /// </summary>
        private LightBoxInfo _lightBoxInfo;

        public AutoUpdateViewModel(bool userInitiated, Action closeAction)
        {
            _closeAction = closeAction;
            // This runs before the estimator exists, which is harmless because the setter only
            // touches the still-null lightbox.
            IsCheckingForUpdates = true;
            UserInitiated = userInitiated;

            // Created with no segments; CheckingForUpdatesState replaces them immediately.
            _progressEstimator = new SSProgressEstimator(new ProgressEstimatorSegment[] { });
            _progressEstimator.PercentChanged += (s, e) => PercentComplete = _progressEstimator.Percent;

            // This must come after the estimator is created, because it calls Finished,
            // ClearSegments and Start on it.
            CheckingForUpdatesState();

            ButtonText = L._("Cancel");
            // The command closes in every state, with no check of its own; it is IsButtonEnabled
            // that is false while checking or updating.
            ButtonCommand = new RelayCommand(Close);

            SSAppServiceCallbacks.Instance.UpdateFound += UpdateFound;
            SSAppServiceCallbacks.Instance.NoUpdateRequired += NoUpdateRequired;
            SSAppServiceCallbacks.Instance.UpdateStatusChanged += UpdateStatusChanged;
            SSAppServiceCallbacks.Instance.UpdateFailed += UpdateFailed;
            SSAppServiceCallbacks.Instance.UpdatedSuccessfully += UpdatedSuccessfully;
            SSAppServiceCallbacks.Instance.Disconnected += ServiceDisconnected;
            // The handlers are attached first, so a service that is already down goes straight to
            // the "No response" failure state. If the check throws, the error is only logged and
            // the dialog stays in the checking state.
            try { if (!Engine.Win.ServiceUtil.IsRunning()) ServiceDisconnected(); }
            catch (Exception ex) { Log.Exception(LogCat, ex, "Failed to check if service is running"); }

            L.LocaleChanged += LocaleChanged;
        }

        private void LocaleChanged(object sender, EventArgs e)
        {
            // Raised so that bindings re-read these values under the new locale.
            OnPropertyChanged(nameof(Stream), nameof(MessageText), nameof(ButtonText));
        }

        private void CheckingForUpdatesState()
        {
            MessageText = L._("Checking for updates");
            // Finishing before clearing ends any earlier run, so the estimator restarts from a
            // single fresh segment of 6*1000.
            _progressEstimator.Finished();
            _progressEstimator.ClearSegments();
            _progressEstimator.AddSegments(new ProgressEstimatorSegment(6*1000));
            _progressEstimator.Start();
            IsCheckingForUpdates = true;
        }

        private void UpdateFound(bool isUserAction)
        {
            Log.Info(LogCat, $"Update found [is user action: {isUserAction}]");

            // Ends the checking estimate; from here on, progress comes from UpdateStatusChanged,
            // starting at the 0 set below.
            _progressEstimator.Finished(true);
            // IsDoingUpdate is set before checking is cleared, so IsCheckingOrDoingUpdate never
            // drops to false in between and the close button stays hidden.
            IsDoingUpdate = true;
            IsCheckingForUpdates = false;
            PercentComplete = 0;
            MessageText = L._("Downloading update");
        }

        private void UpdateStatusChanged(bool isUserAction, double progress, UpdateProgressStatus status)
        {
            // The progress value is used as given, with no scaling.
            MessageText = UpdateMangerEx.ToTranslatable(status);
            PercentComplete = progress;
        }

        private void UpdateFailed(bool isUserAction, string errorMessage)
        {
            Log.Info(LogCat, $"Update failed [is user action: {isUserAction}]. {errorMessage}");
            // The reported error is put on its own line under the "Update failed" heading.
            var error = L._("Update failed{0}{1}", Environment.NewLine, errorMessage);
            var buttonText = L._("Close");
            HandleFailure(error, buttonText);
        }

        private void ServiceDisconnected(object sender, EventArgs e)
        {
            ServiceDisconnected();
        }

        private void ServiceDisconnected()
        {
            Log.Info(LogCat, "Service disconnected");
            var error = L._("No response");
            var buttonText = L._("Close");
            HandleFailure(error, buttonText);
        }

        /// <summary>
        /// Shared by UpdateFailed and both ServiceDisconnected overloads. Clearing both busy flags
        /// re-enables the button and shows the lightbox close. HasUpdateFailed is set last, which
        /// switches Icon to "failure".
        /// </summary>
        private void HandleFailure(ITranslatable error, ITranslatable buttonText)
        {
            MessageText = error;
            ButtonText = buttonText;
            _progressEstimator.Finished();
            PercentComplete = 0;
            IsCheckingForUpdates = false;
            IsDoingUpdate = false;
            HasUpdateFailed = true;
        }

        private void NoUpdateRequired(bool isUserAction)
        {
            Log.Info(LogCat, $"No update found [is user action: {isUserAction}]");
            // This ends in the same state as UpdatedSuccessfully; only the estimator call differs.
            _progressEstimator.FinishedWithAnimation();
            IsCheckingForUpdates = false;
            IsDoingUpdate = false;
            MessageText = L._("You have the latest {0}", Config.Instance.BrandDisplayName);
            ButtonText = L._("Close");
            HasUpdateSucceeded = true;
        }

        private void UpdatedSuccessfully(bool isUserAction)
        {
            Log.Info(LogCat, $"Update applied [is user action: {isUserAction}]");
            // The message is the same as for NoUpdateRequired, so the user sees "latest" whether
            // or not anything was installed.
            _progressEstimator.Finished();
            IsCheckingForUpdates = false;
            IsDoingUpdate = false;
            MessageText = L._("You have the latest {0}", Config.Instance.BrandDisplayName);
            ButtonText = L._("Close");
            HasUpdateSucceeded = true;
        }

        /// <summary>
        /// The command parameter is ignored, and a null close action makes the call do nothing.
        /// </summary>
        private void Close(object paramter = null)
        {
            _closeAction?.Invoke();
        }

        /// <summary>
        /// Stores the lightbox and applies the current busy state to it at once, so it is correct
        /// even if attached after the flags changed.
        /// </summary>
        public void UpdateLightBoxCloseButton(LightBoxInfo lbi)
        {
            _lightBoxInfo = lbi;
            UpdateLightBoxCloseButton();
        }

        private void UpdateLightBoxCloseButton()
        {
            if (_lightBoxInfo == null) return;

            // The close control is shown only while the dialog is neither checking nor updating.
            _lightBoxInfo.HasClose = !IsDoingUpdate && !IsCheckingForUpdates;
        }

        /// <summary>
        /// This removes the handlers added in the constructor so the shared callback instance and
        /// the locale event stop reaching this view model.
        /// </summary>
        public void Dispose()
        {
            SSAppServiceCallbacks.Instance.UpdateFound -= UpdateFound;
            SSAppServiceCallbacks.Instance.NoUpdateRequired -= NoUpdateRequired;
            SSAppServiceCallbacks.Instance.UpdateStatusChanged -= UpdateStatusChanged;
            SSAppServiceCallbacks.Instance.UpdateFailed -= UpdateFailed;
            SSAppServiceCallbacks.Instance.UpdatedSuccessfully -= UpdatedSuccessfully;
            SSAppServiceCallbacks.Instance.Disconnected -= ServiceDisconnected;
            L.LocaleChanged -= LocaleChanged;
        }
    }
}
