/*
 * Holds one installed application's name, version, publisher, uninstall commands, icon and
 * registry location, and raises INotifyPropertyChanged notifications; it doubles as event data and
 * as a data-contract serializable record. Each field-backed setter stores its value and then calls
 * OnPropertyChanged with one or more names taken from ResourceStrings. The step counters and
 * IsWhitelisted are auto-properties and raise nothing. GenerateUninstallCommand splits
 * UninstallStringOptimal into executable and arguments, and Equals and GetHashCode identify an
 * entry by display name and version only.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using SystemToolsWindows.Certificate;
using SystemToolsWindows.ProcessManagement;
using Utilizr.Logging;
using Utilizr.Windows;
using Log = Utilizr.Logging.Log;

namespace SystemToolsWindows.Applications
{
    [DataContract]
    [Serializable]
    public class ApplicationsEventArgs : EventArgs, INotifyPropertyChanged
    {
        private string _displayName;
        private string _displayVersion;
        private string _publisher;
        private string _uninstallString;
        private string _uninstallStringQuiet;
        private byte[] _icon;
        private string _iconPath;
        private bool _isPendingUninstall;
        private bool _hasUnisntallSuccessfully;
        private string _registryPath;
        private bool _use32BitRegView;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; OnPropertyChanged(ResourceStrings.ar()); }
        }
        [DataMember]
        public string DisplayVersion
        {
            get { return _displayVersion; }
            set { _displayVersion = value; OnPropertyChanged(ResourceStrings.aS()); }
        }
        [DataMember]
        public string Publisher
        {
            get { return _publisher; }
            set { _publisher = value; OnPropertyChanged(ResourceStrings.p()); }
        }
        [DataMember]
        public string UninstallString
        {
            get { return _uninstallString; }
            set
            {
                _uninstallString = value;
                // Raises two notifications: its own name, and a second name that the
                // UninstallStringQuiet setter also raises, so a listener on that shared name hears
                // a change to either uninstall string.
                OnPropertyChanged(ResourceStrings.@as(), ResourceStrings.aT());
            }
        }
        [DataMember]
        public string UninstallStringQuiet
        {
            get { return _uninstallStringQuiet; }
            set
            {
                _uninstallStringQuiet = value;
                OnPropertyChanged(ResourceStrings.at(), ResourceStrings.aT());
            }
        }
        [DataMember]
        public byte[] Icon
        {
            get { return _icon; }
            set { _icon = value; OnPropertyChanged(ResourceStrings.aU()); }
        }
        [DataMember]
        public string IconPath
        {
            get { return _iconPath; }
            set { _iconPath = value; OnPropertyChanged(ResourceStrings.au()); }
        }
        [DataMember]
        public bool IsPendingUninstall
        {
            get { return _isPendingUninstall; }
            set { _isPendingUninstall = value; OnPropertyChanged(ResourceStrings.aV()); }
        }
        [DataMember]
        public bool HasUninstalledSuccessfully
        {
            get { return _hasUnisntallSuccessfully; }
            set { _hasUnisntallSuccessfully = value; OnPropertyChanged(ResourceStrings.av()); }
        }
        [DataMember]
        public string RegistryPath
        {
            get { return _registryPath; }
            set { _registryPath = value; OnPropertyChanged(ResourceStrings.aW()); }
        }
        [DataMember]
        public bool Use32BitRegView
        {
            get { return _use32BitRegView; }
            set { _use32BitRegView = value; OnPropertyChanged(ResourceStrings.aw()); }
        }

        /// <summary>
        /// CurrentStep, OverallSteps, SuccessfullSteps and IsWhitelisted are plain auto-properties,
        /// so changing them never raises PropertyChanged.
        /// </summary>
        [DataMember]
        public int CurrentStep { get; set; }
        [DataMember]
        public int OverallSteps { get; set; }
        [DataMember]
        public int SuccessfullSteps { get; set; }

        [DataMember]
        public bool IsWhitelisted { get; set; }

        /// <summary>
        /// Not a data member, so it is computed on each read rather than serialized; a null or
        /// empty quiet string falls back to UninstallString, e.g. quiet "" and normal "x.exe /u"
        /// gives "x.exe /u".
        /// </summary>
        public string UninstallStringOptimal
        {
            get
            {
                return !string.IsNullOrEmpty(UninstallStringQuiet) ?  UninstallStringQuiet : UninstallString;
            }
        }

        public ApplicationsEventArgs()
        {
            // Going through the property raises PropertyChanged, but no handler can be attached
            // yet inside the constructor, so this only fixes the initial state.
            IsPendingUninstall = false;
        }

        public ApplicationsEventArgs(string displayName, string version, string publisher, string uninstallStr, string uninstallStrQuiet)
        {
            DisplayName = displayName;
            DisplayVersion = version;
            Publisher = publisher;
            UninstallString = uninstallStr;
            UninstallStringQuiet = uninstallStrQuiet;
            IsPendingUninstall = false;
        }

        /// <summary>
        /// Matches the optimal command against a case-insensitive pattern from ResourceStrings and
        /// hands back groups 1 and 2 as executable and arguments; when the pattern does not match,
        /// both group values are empty strings, and the full command is still returned unchanged. A
        /// null command makes Regex.Match throw.
        /// </summary>
        public string GenerateUninstallCommand(out string targetExe, out string targetArgs)
        {
            string uninstallCommand = UninstallStringOptimal;
            var targetExtractor = new Regex(ResourceStrings.aX(), RegexOptions.IgnoreCase);

            var reMatch = targetExtractor.Match(uninstallCommand);
            targetExe = reMatch.Groups[1].Value;
            targetArgs = reMatch.Groups[2].Value;

            return uninstallCommand;
        }

        public override bool Equals(object obj)
        {
            var instance = obj as ApplicationsEventArgs;
            if (instance == null)
            {
                return false;
            }

            // Publisher, uninstall strings and registry path are ignored, so two entries with the
            // same display name and version compare equal; a derived type passes the as cast too.
            return string.Equals(DisplayName, instance.DisplayName) && string.Equals(DisplayVersion, instance.DisplayVersion);
        }

        public override int GetHashCode()
        {
            // Hashes a formatted string of the same two fields Equals compares, so equal instances
            // get equal hash codes; null fields format as empty text.
            return string.Format(ResourceStrings.ax(), DisplayName, DisplayVersion).GetHashCode();
        }

        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            // Takes several names so one setter can announce related properties together; the null
            // check runs per name, and nothing is raised when no handler is attached.
            foreach (var name in propertyNames)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }


    }
}
