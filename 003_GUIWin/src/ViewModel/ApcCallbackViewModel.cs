/*
 * Backs a notice about one file while it is under threat review. The notice starts with
 * in-progress text and the threat image. When ScanComplete changes, the header, button and image
 * switch, and the message depends on IsClean. Each change of ScanComplete also starts a background
 * task that waits one minute and then raises Close through CloseCommand. The constructor
 * subscribes to locale changes, and Dispose removes that subscription.
 */
using GetText;
using System;
using System.Windows.Input;
using Utilizr;
using Utilizr.Async;
using Utilizr.FileSystem;
using Garleria.WPF;

namespace GUI.Win.ViewModel
{
    public class ApcCallbackViewModel : ParentViewModel, IDisposable
    {
        private string _filePath;
        private bool _scanComplete;
        private bool _isClean;
        private bool _wasShown;

        public event EventHandler Close;

        /// <summary>
        /// The file name is derived from FilePath on each read, and it is null when the path is
        /// null or empty.
        /// </summary>
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    return null;
                }

                return PathHelper.GetFileName(FilePath);
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                // The comparison is ordinal, so only an exact change of the path raises
                // notifications. FileName is raised as well because it is derived from the path.
                if (string.Equals(_filePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                _filePath = value;
                OnPropertyChanged(nameof(FilePath));
                OnPropertyChanged(nameof(FileName));
            }
        }

        public string Image
        {
            get
            {
                // The clean image needs both flags. While the scan is still running, the threat
                // image shows even if IsClean is already true.
                if (ScanComplete && IsClean)
                {
                    return "images\\lb-warn-clean.png";
                }
                else
                {
                    return "images\\lb-warn-threat.png";
                }
            }
        }

        public bool ScanComplete
        {
            get
            {
                return _scanComplete;
            }
            set
            {
                if (value == _scanComplete)
                {
                    return;
                }

                _scanComplete = value;
                // Changing ScanComplete changes the header, message and button, so all text is
                // re-raised through InitText.
                OnPropertyChanged(nameof(ScanComplete), nameof(Image));
                InitText();

                // Every change of value, including a reset to false, starts its own timer of 1000
                // * 60 ms, which is 60,000 ms or one minute. The timer is not cancelled by
                // closing.
                AsyncHelper.BeginExecute(() =>
                {
                    Sleeper.Sleep(1000 * 60);
                    CloseCommand.Execute(null);
                });
            }
        }

        public bool IsClean
        {
            get
            {
                return _isClean;
            }
            set
            {
                if (_isClean == value)
                {
                    return;
                }

                _isClean = value;
                // Only Image and Message depend on IsClean. Header and ButtonText depend only on
                // ScanComplete, so they are not raised here.
                OnPropertyChanged(nameof(Image));
                OnPropertyChanged(nameof(Message));
                OnPropertyChanged(nameof(IsClean));
            }
        }

        public ITranslatable Header
        {
            get
            {
                if (!ScanComplete)
                {
                    return L._i("Threat detection in progress");
                }
                else
                {
                    return L._i("One-time scan complete");
                }
            }
        }

        public ITranslatable Message
        {
            get
            {
                // IsClean has no effect until the scan completes. After that, a threat gets the
                // blocked text and a clean result gets the text about deferring to system
                // protection.
                if (ScanComplete)
                {
                    if (!IsClean)
                    {
                        return L._i("{0} has blocked this threat.{1}You can manage your protection settings from {0} at any time.", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName, Environment.NewLine));
                    }
                    else
                    {
                        return L._i("Blocking of this threat has been deferred to system protection. See our <a href=\"https://support.example/en-us/article/understanding-threat-management-detections-windows\">{0} documentation</a> for more details.{1}If you think this file has been incorrectly determined as threat, please tell us at our <a href=\"https://support.example/contact_form_false_positive\">false positive form</a>.", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName, Environment.NewLine));
                    }
                }
                else
                {
                    return L._i("We're reviewing this file and will notify you of the results. {0} protection is separate and continues to run on your device.", () => L.args(Branding.Desktop.Config.Instance.BrandDisplayName));
                }
            }
        }

        public ITranslatable ButtonText
        {
            get
            {
                if (!ScanComplete)
                {
                    return L._i("OK");
                }
                else
                {
                    return L._i("View Protection");
                }
            }
        }

        public ICommand CloseCommand { get; }

        public ApcCallbackViewModel(string filePath)
        {
            // The path is set through the property, so its change notifications are raised during
            // construction.
            FilePath = filePath;
            CloseCommand = new RelayCommand(OnClose);

            // L.LocaleChanged is a static event, so it keeps this instance reachable until Dispose
            // unsubscribes.
            L.LocaleChanged += LocaleChanged;
        }

        /// <summary>
        /// The shown code only stores this flag and raises its change notification.
        /// </summary>
        public bool WasShown
        {
            get
            {
                return _wasShown;
            }
            set
            {
                if (_wasShown == value)
                {
                    return;
                }

                _wasShown = value;
                OnPropertyChanged(nameof(WasShown));
            }
        }

        protected virtual void OnClose(object parameter = null)
        {
            // The null-conditional call means closing with no listener attached does nothing.
            Close?.Invoke(this, EventArgs.Empty);
        }

        private void InitText()
        {
            OnPropertyChanged(nameof(Message), nameof(Header), nameof(ButtonText));
        }

        private void LocaleChanged(object sender, EventArgs e)
        {
            InitText();
        }

        public void Dispose()
        {
            // This removes the only event subscription the class makes on another object.
            L.LocaleChanged -= LocaleChanged;
        }
    }
}
