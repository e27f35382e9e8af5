/*
 * Registry startup entries are disabled by deleting their named value from the key at the stored
 * location, and enabled by writing that value back from the saved data and value kind. Both
 * methods choose the registry view the same way, log any exception and return false on failure.
 */
namespace SystemToolsWindows.StartupItems.Type
{
    using System;
    using Utilizr.Info;
    using Utilizr.Logging;
    using Utilizr.Windows;

    public static class RegistryStartupProgram
    {
        public static StartupProgramType StartupProgramType
        {
            get;
        }

        public static bool Disable(StartupProgramEventArgs toDisable, StartupProgramData toDisableData, string userSID)
        {
            var retval = false;
            try
            {
                // Any view other than Registry64 selects the 32-bit view, but Default defers to
                // the OS: on a 64-bit OS Default gives false (64-bit view), and Registry32 always
                // gives true.
                var use32BitView = !(toDisableData.RegView == RegistryViewType.Registry64);
                if(toDisableData.RegView == RegistryViewType.Default)
                    use32BitView = !Platform.Is64BitOS;

                // The value name is the program's Name, so the entry is found only if it was
                // registered under exactly that name.
                using (var key = RegistryHelper.GetKeyFromPath(toDisableData.Location, use32BitView, userSID, true))
                    key.DeleteValue(toDisable.Name);

                retval = true;
            }
            catch (Exception ex)
            {
                Log.Exception(StartupProgramManagement.LogCat, ex);
            }

            return retval;
        }

        public static bool Enable(StartupProgramEventArgs toEnable, StartupProgramData toEnableData, string userSID)
        {
            var retval = false;

            try
            {
                var use32BitView = !(toEnableData.RegView == RegistryViewType.Registry64);
                if (toEnableData.RegView == RegistryViewType.Default)
                    use32BitView = !Platform.Is64BitOS ;

                // The saved data string is converted to the stored value kind before being
                // written, so a DWord, for example, is not written as text.
                using (var key = RegistryHelper.GetKeyFromPath(toEnableData.Location, use32BitView, userSID, true))
                    key.SetValue(toEnable.Name, RegistryHelper.ConvertToCorrectType(toEnableData.Data, toEnableData.RegType), toEnableData.RegType);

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
