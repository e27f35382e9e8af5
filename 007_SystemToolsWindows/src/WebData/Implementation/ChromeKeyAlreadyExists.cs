using System;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Thrown by <see cref="ChromeData.InstallExtensionLegit"/> when the extension is registered for the user already.
    /// </summary>
    public class ChromeKeyAlreadyExists : Exception
    {
        public ChromeKeyAlreadyExists(string extensionID)
            : base($"Extension {extensionID} is registered already")
        {
        }
    }
}
