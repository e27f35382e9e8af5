using System;
using System.ComponentModel;
using System.Windows;

namespace Garleria.WPF.Model
{
    public class LightBoxInfo : INotifyPropertyChanged
    {
        private bool _show;
        private bool _hasClose;
        private Action _closedCallback;

        public event PropertyChangedEventHandler PropertyChanged;

        public UIElement Content { get; }

        public bool CloseOnBackgroundClick { get; }

        public bool Show
        {
            get => _show;
            set
            {
                if (_show == value)
                    return;
                _show = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Show)));
                // The callback is cleared before it runs, so it fires once even if it sets Show
                // again.
                if (!value)
                {
                    var callback = _closedCallback;
                    _closedCallback = null;
                    callback?.Invoke();
                }
            }
        }

        public bool HasClose
        {
            get => _hasClose;
            set
            {
                if (_hasClose == value)
                    return;
                _hasClose = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasClose)));
            }
        }

        public LightBoxInfo(UIElement content, bool show = true, bool hasClose = true, bool closeOnBackgroundClick = false, Action closedCallback = null)
        {
            Content = content;
            // Without content the box never starts shown.
            _show = show && content != null;
            _hasClose = hasClose;
            CloseOnBackgroundClick = closeOnBackgroundClick;
            // Runs on the first change of Show to false. A box that is never shown never calls it.
            _closedCallback = closedCallback;
        }

        public static LightBoxInfo Empty()
        {
            // No content, hidden, and without a close button.
            return new LightBoxInfo(null, false, false);
        }
    }
}
