using System;

namespace Utilizr.Windows
{
    public static class KnownFolders
    {
        public static string GetProgramFiles()
        {
            // ProgramW6432 names the 64-bit folder even inside a 32-bit process, where the special
            // folder gives the x86 one.
            string native = Environment.GetEnvironmentVariable("ProgramW6432");
            return string.IsNullOrEmpty(native)
                ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                : native;
        }

        public static string GetProgramFilesx86()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }
    }
}
