using System;

namespace Utilizr.Windows
{
    /// <summary>
    /// The Program Files folders, the same from 32-bit and 64-bit processes.
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// The native Program Files (the 64-bit one on 64-bit Windows, even from a 32-bit process).
        /// </summary>
        public static string GetProgramFiles()
        {
            string native = Environment.GetEnvironmentVariable("ProgramW6432");
            return string.IsNullOrEmpty(native)
                ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                : native;
        }

        /// <summary>
        /// Program Files (x86) on 64-bit Windows, Program Files on 32-bit Windows.
        /// </summary>
        public static string GetProgramFilesx86()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }
    }
}
