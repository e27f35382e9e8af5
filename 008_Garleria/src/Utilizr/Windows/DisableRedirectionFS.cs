using System;
using System.Runtime.InteropServices;

namespace Utilizr.Windows
{
    /// <summary>
    /// Turns off WOW64 file-system redirection for the current thread until disposed. Does nothing
    /// unless a 32-bit process runs on a 64-bit OS.
    /// </summary>
    public class DisableRedirectionFS : IDisposable
    {
        private IntPtr _oldValue;
        private bool _disabled;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(out IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

        public DisableRedirectionFS()
        {
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                _disabled = Wow64DisableWow64FsRedirection(out _oldValue);
        }

        public void Dispose()
        {
            if (!_disabled)
                return;

            Wow64RevertWow64FsRedirection(_oldValue);
            _disabled = false;
        }
    }
}
