namespace SystemToolsWindows.StartupItems.Type
{
    using System;
    using System.IO;
    using Utilizr.FileSystem;
    using Utilizr.Logging;

    /// <summary>
    /// Provides a profile of aspects of dealing with a file start up item
    /// </summary>
    public static class FileStartupProgram
    {
        /// <summary>
        /// The start up program type
        /// </summary>
        public static StartupProgramType StartupProgramType
        {
            get { return StartupProgramType.File; }
        }

        /// <summary>
        /// Disables the file startup item by taking ones path (location) and moving to the desired directory
        /// </summary>
        /// <param name="toDisable">The original executable start up item to disable</param>
        /// <param name="toDisableDetails">Details on where the file resides (for disabling, it will be Data)</param>
        /// <param name="outputDirectory">The directory to move the executable to</param>
        /// <returns></returns>
        public static bool Disable(StartupProgramEventArgs toDisable, StartupProgramData toDisableDetails, string outputDirectory)
        {
            bool retval = false;
            try
            {
                // For file items Data holds the full path of the startup file.
                var fi = new FileInfo(toDisableDetails.Data);
                // The file keeps its name in the output folder; MoveTo throws if a file of that
                // name is already there, and the failure is logged.
                var toPath = Path.Combine(outputDirectory, fi.Name);

                //assumptiosn made: secuirty is not restricting the source directory
                fi.MoveTo(toPath);

                //update the icon path for disaplying / future enabling 
                toDisable.IconDataPath = toPath;

                retval = true;
            }
            catch (Exception ex)
            {
                Log.Exception(StartupProgramManagement.LogCat, ex);
            }

            return retval;
        }

        /// <summary>
        /// Enables the file startup item by moving the executable from the output directory to its origin, as inidcated by the path (location)
        /// </summary>
        /// <param name="toEnable">The details on the executable to enable</param>
        /// <param name="toEnableDetails">Details on where the file resides (for enabling, it will be Location)</param>
        /// <param name="outputDirectory">The output directory where the file currently resides (that we need to move from)</param>
        /// <returns>True if successful, false otherwise</returns>
        public static bool Enable(StartupProgramEventArgs toEnable, StartupProgramData toEnableDetails, string outputDirectory)
        {
            bool retval = false;
            try
            {
                // Probing starts with the bare Name and then tries Name plus each known executable
                // extension in list order; the first file that exists wins.
                int count = 0;
                bool found = false;

                //Multiple file extensions are supported, so lets also check those out
                var path = Path.Combine(outputDirectory, toEnable.Name);
                while (!(found = File.Exists(path)))
                {
                    if (count >= ExecutableExtensionRemover.FileExtensions.Count)
                        break;

                    // A dot is added only when the extension lacks one, so "exe" and ".exe" both
                    // give "Name.exe".
                    var newPath = string.Format("{0}{1}{2}",
                        toEnable.Name,
                        ExecutableExtensionRemover.FileExtensions[count].StartsWith(".") ? string.Empty : ".",
                        ExecutableExtensionRemover.FileExtensions[count]);

                    path = Path.Combine(outputDirectory, newPath);
                    count++;

                }

                // When no candidate exists, false is returned without logging.
                if (!found)
                    return retval;

                //assumptiosn made: secuirty is not restricting the source directory
                FileInfo fi = new FileInfo(path);
                // The file goes back to the path stored in Data, which was its source path when it
                // was disabled.
                fi.MoveTo(toEnableDetails.Data);

                //update the icon path
                toEnable.IconDataPath = toEnableDetails.Data;

                retval = true;

            }
            catch (Exception ex)
            {
                Log.Exception(StartupProgramManagement.LogCat, ex);
            }

            return retval;
        }
    }
}
