using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Garleria.WPF;

namespace GUI.Win.ViewModel
{
    public class CustomDuplicateScanOptionsViewModel : ParentViewModel
    {
        public string FoldersText { get; set; } = "";
        public string FilesText { get; set; } = "";
        public string FoldersIgnoredText { get; set; } = "";
        public string FilesIgnoredText { get; set; } = "";

        /// <summary>
        /// These are recomputed from the text on every read.
        /// </summary>
        public List<string> Folders => Lines(FoldersText);
        public List<string> Files => Lines(FilesText);
        public List<string> FoldersIgnored => Lines(FoldersIgnoredText);
        public List<string> FilesIgnored => Lines(FilesIgnoredText);

        public ICommand StartScanCommand { get; }

        public CustomDuplicateScanOptionsViewModel()
        {
            StartScanCommand = new RelayCommand(p => DuplicatesViewModel.Instance.StartCustomScan(this));
        }

        /// <summary>
        /// The text is split on CR and LF, each line is trimmed, and blank lines are dropped; null
        /// gives an empty list. For example, "a\r\n  \r\n b " gives ["a", "b"].
        /// </summary>
        private static List<string> Lines(string text)
        {
            return (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
        }
    }
}
