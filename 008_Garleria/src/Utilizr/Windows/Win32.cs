using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Utilizr.Info;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Utilizr.Windows
{
    public static class Win32
    {
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private const uint THREAD_SUSPEND_RESUME = 0x0002;
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const uint TOKEN_QUERY = 0x0008;
        private const int ERROR_FILE_NOT_FOUND = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WIN32_FIND_DATAW
        {
            public FileAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;

            public long GetSize()
            {
                return ((long)nFileSizeHigh << 32) | nFileSizeLow;
            }

            public string GetExtension()
            {
                return Path.GetExtension(cFileName ?? string.Empty);
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool MoveFileExW(string lpExistingFileName, string lpNewFileName, MoveFileFlags dwFlags);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenThread(uint dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int ResumeThread(IntPtr hThread);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        public static void ResumeProcess(Process process)
        {
            foreach (ProcessThread thread in process.Threads)
            {
                IntPtr handle = OpenThread(THREAD_SUSPEND_RESUME, false, (uint)thread.Id);
                if (handle == IntPtr.Zero)
                    continue;

                ResumeThread(handle);
                CloseHandle(handle);
            }
        }

        public static bool ProcessOwnedByUser(int pid, string userSid)
        {
            IntPtr process = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pid);
            if (process == IntPtr.Zero)
                return false;

            try
            {
                if (!OpenProcessToken(process, TOKEN_QUERY, out IntPtr token))
                    return false;

                try
                {
                    using (var identity = new WindowsIdentity(token))
                    {
                        return string.Equals(identity.User?.Value, userSid, StringComparison.OrdinalIgnoreCase);
                    }
                }
                finally
                {
                    CloseHandle(token);
                }
            }
            finally
            {
                CloseHandle(process);
            }
        }

        public static WIN32_FIND_DATAW OpenPath(this string path, out IntPtr handle)
        {
            if (!Platform.IsWindows)
            {
                handle = INVALID_HANDLE_VALUE;
                return ReadFindData(path);
            }

            handle = FindFirstFileW(path, out WIN32_FIND_DATAW data);
            if (handle == INVALID_HANDLE_VALUE)
                throw new Win32Exception(Marshal.GetLastWin32Error(), path);

            return data;
        }

        private static WIN32_FIND_DATAW ReadFindData(string path)
        {
            FileSystemInfo info = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
            if (!info.Exists)
                throw new Win32Exception(ERROR_FILE_NOT_FOUND, path);

            long size = (info as FileInfo)?.Length ?? 0;
            return new WIN32_FIND_DATAW
            {
                dwFileAttributes = info.Attributes,
                nFileSizeHigh = (uint)(size >> 32),
                nFileSizeLow = (uint)size,
                cFileName = info.Name,
            };
        }

        public static void OpenPathFinished(this string path, IntPtr handle)
        {
            if (handle != INVALID_HANDLE_VALUE && handle != IntPtr.Zero)
                FindClose(handle);
        }
    }
}
