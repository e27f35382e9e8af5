using System;

namespace AviraLib
{
    /// <summary>
    /// Thrown by Initialize when the engine licence file is missing.
    /// </summary>
    public class AntivirusInitLicenceDownloadException : Exception
    {
        public AntivirusInitLicenceDownloadException(string message) : base(message)
        {
        }
    }
}
