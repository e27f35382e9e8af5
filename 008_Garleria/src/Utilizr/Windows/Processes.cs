using System;
using System.Runtime.InteropServices;

namespace Utilizr.Windows
{
    public static class Processes
    {
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint INFINITE = 0xFFFFFFFF;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine,
            IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
            IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Returns IntPtr.Zero on failure. A non-zero block must be freed with
        /// DestroyEnvironmentBlock. Passing false gives the user's own variables, not this
        /// process's.
        /// </summary>
        public static IntPtr GetEnvironmentBlock(IntPtr userToken)
        {
            return CreateEnvironmentBlock(out IntPtr block, userToken, false) ? block : IntPtr.Zero;
        }

        /// <summary>
        /// Starts cmd under the given token. Returns false if creation fails. With waitForExit it
        /// blocks with no timeout until the process exits.
        /// </summary>
        public static bool LaunchProcessAsUser(string cmd, IntPtr userToken, IntPtr envBlock, bool waitForExit)
        {
            // winsta0\default is the interactive desktop, so any windows are visible to the
            // logged-on user.
            var startupInfo = new STARTUPINFO
            {
                cb = Marshal.SizeOf(typeof(STARTUPINFO)),
                lpDesktop = @"winsta0\default",
            };

            // A block from CreateEnvironmentBlock is Unicode, so the flag must be set whenever one
            // is passed. Zero means the child inherits this process's environment.
            uint flags = envBlock == IntPtr.Zero ? 0 : CREATE_UNICODE_ENVIRONMENT;
            if (!CreateProcessAsUser(userToken, null, cmd, IntPtr.Zero, IntPtr.Zero, false, flags, envBlock, null,
                ref startupInfo, out PROCESS_INFORMATION processInfo))
                return false;

            if (waitForExit)
                WaitForSingleObject(processInfo.hProcess, INFINITE);

            // Closing both handles avoids leaking them; it does not end the started process.
            CloseHandle(processInfo.hThread);
            CloseHandle(processInfo.hProcess);
            return true;
        }

        public static bool LaunchAndWaitAsUser(string file, uint pid, bool waitForExit)
        {
            // A zero token means the duplication failed, so nothing is started.
            IntPtr userToken = Security.DuplicateProcessToken(pid);
            if (userToken == IntPtr.Zero)
                return false;

            // A failed environment block is not fatal: the launch goes ahead with the inherited
            // environment.
            IntPtr envBlock = GetEnvironmentBlock(userToken);
            try
            {
                return LaunchProcessAsUser(file, userToken, envBlock, waitForExit);
            }
            finally
            {
                // Cleanup runs even if the launch throws. The token is owned by this method and
                // closed here.
                if (envBlock != IntPtr.Zero)
                    DestroyEnvironmentBlock(envBlock);
                CloseHandle(userToken);
            }
        }
    }
}
