using System.IO;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Windows;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Opera uses Chrome's profile layout, so only the paths, names and install step differ.
    /// </summary>
    public class OperaData : ChromeData
    {
        public override string ProcessName => "opera";

        public override Browser WebBrowser => Browser.Opera;

        protected override string UserChoiceRegistryValue => "OperaStable";

        protected override string ProfilePath => PathHelper.Combine(GetExplorerShellFolder("AppData"), "Opera Software", "Opera Stable");

        public OperaData(string userSID) : base(userSID) {}

        public override bool IsInstalled()
        {
            // Opera is looked for through its launcher, not through a file named after
            // ProcessName.
            string processFileName = Path.Combine("Opera", "launcher.exe");

            // Installed for this user alone under Local AppData\Programs, or for all users.
            if (File.Exists(PathHelper.Combine(GetExplorerShellFolder("Local AppData"), "Programs", processFileName)) ||
                File.Exists(Path.Combine(KnownFolders.GetProgramFiles(), processFileName)))
                return true;

            if (!Platform.Is64BitOS)
                return false;

            return File.Exists(Path.Combine(KnownFolders.GetProgramFilesx86(), processFileName));
        }

        public override void InstallExtensionLegit(string extensionID)
        {
            // No registry entry is made; the add-ons page for this ID is opened instead.
            Open($"https://addons.opera.com/extensions/details/{extensionID}");
        }
    }
}
