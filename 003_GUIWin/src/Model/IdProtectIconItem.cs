using System.ComponentModel;
using GetText;

namespace GUI.Win.Model
{
    public enum IdProtectIconItemMode
    {
        Normal,
        Selected,
        Faded
    }

    /// <summary>
    /// Bindable icon item whose display mode and texts can change while shown.
    /// </summary>
    public class IdProtectIconItem : INotifyPropertyChanged
    {
        private IdProtectIconItemMode _guiMode;

        public event PropertyChangedEventHandler PropertyChanged;

        public string IconRaw { get; set; }
        public ITranslatable Text { get; set; }
        public ITranslatable Tooltip { get; set; }

        public IdProtectIconItemMode GuiMode
        {
            get => _guiMode;
            set
            {
                // Setting the same mode raises no notice, so bindings do not refresh needlessly.
                if (_guiMode == value)
                    return;
                _guiMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GuiMode)));
            }
        }

        /// <summary>
        /// Text and Tooltip keep the same objects across a locale change; these notices make
        /// bindings read them again.
        /// </summary>
        public void InvalidateLocale()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tooltip)));
        }
    }
}
