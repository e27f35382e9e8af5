using System;

namespace SystemToolsWindows.WebData.Implementation
{
    /// <summary>
    /// Thrown by InstallExtensionLegit when the extension's registry key is already there.
    /// </summary>
    public class ChromeKeyAlreadyExists : Exception
    {
        public ChromeKeyAlreadyExists(string extensionID)
            : base($"Extension {extensionID} is registered already")
        {
        }
    }
}
