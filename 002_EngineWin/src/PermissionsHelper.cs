using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Utilizr.Logging;
using ho;

namespace Engine.Win
{
    public static class PermissionsHelper
    {
        private static readonly string _logCat = Strings.PERMISSIONS_HELPER;

        /// <summary>
        /// Set permissions for the given directory that grants full control to admins and read and execute to
        /// users and world. This overwrites and removes all other permissions.
        /// </summary>
        /// <param name="directory">Directory to change permissions for</param>
        /// <returns>True if the directory permissions were set successfully, otherwise false</returns>
        public static bool AdminFullControlOnly(string directory)
        {
            try
            {
                SecurityIdentifier world = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                SecurityIdentifier builtInUsersGroup = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                SecurityIdentifier builtInAdministratorsGroup = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                var directoryInfo = new DirectoryInfo(directory);
                var security = directoryInfo.GetAccessControl();
                // Blocks inherited rules and drops the ones already inherited, so only the rules
                // added below apply afterwards.
                security.SetAccessRuleProtection(true, false); // Enable / disable owner and permission inheritance

                // Remove all existing rules.
                foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    security.RemoveAccessRule(rule);
                }

                // Admins can get full control
                security.AddAccessRule(GetFullControlAllowRule(builtInAdministratorsGroup, true));
                security.AddAccessRule(GetFullControlAllowRule(builtInAdministratorsGroup, false));

                // Users can read and execute
                security.AddAccessRule(GetReadAndExecuteAllowRule(builtInUsersGroup, true));
                security.AddAccessRule(GetReadAndExecuteAllowRule(builtInUsersGroup, false));

                // Everyone else can read and execute
                security.AddAccessRule(GetReadAndExecuteAllowRule(world, true));
                security.AddAccessRule(GetReadAndExecuteAllowRule(world, false));

                // Nothing is written to disk until this call; any earlier failure leaves the
                // directory's ACL unchanged.
                directoryInfo.SetAccessControl(security);

                return true;
            }
            catch (Exception ex)
            {
                // Every failure is logged and reported as false rather than thrown, so callers
                // must check the return value.
                Log.Exception(_logCat, ex, Strings.FAILED_TO + directory + Strings.ENGINE_BACKSLASHDOT);
                return false;
            }
        }

        /// <summary>
        /// Set permissions for the given directory that grants full control to admins, users and world. This
        /// overwrites and removes all other permissions.
        /// </summary>
        /// <param name="directory">Directory to change permissions for</param>
        /// <returns>True if the directory permissions were set successfully, otherwise false</returns>
        public static bool FullControlAll(string directory)
        {
            try
            {
                SecurityIdentifier world = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                SecurityIdentifier builtInUsersGroup = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                SecurityIdentifier builtInAdministratorsGroup = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);

                var directoryInfo = new DirectoryInfo(directory);
                var security = directoryInfo.GetAccessControl();
                security.SetAccessRuleProtection(true, false); // Enable / disable owner and permission inheritance

                // Remove all existing rules.
                foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    security.RemoveAccessRule(rule);
                }

                // Admins, users, and everyone else can get full control
                security.AddAccessRule(GetFullControlAllowRule(builtInAdministratorsGroup, true));
                security.AddAccessRule(GetFullControlAllowRule(builtInAdministratorsGroup, false));
                security.AddAccessRule(GetFullControlAllowRule(builtInUsersGroup, true));
                security.AddAccessRule(GetFullControlAllowRule(builtInUsersGroup, false));
                security.AddAccessRule(GetFullControlAllowRule(world, true));
                security.AddAccessRule(GetFullControlAllowRule(world, false));

                directoryInfo.SetAccessControl(security);

                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(_logCat, ex, Strings.FAILED_TO + directory + Strings.ENGINE_BACKSLASHDOT);
                return false;
            }
        }

        private static FileSystemAccessRule GetFullControlAllowRule(SecurityIdentifier sid, bool inheritable)
        {
            // inheritable true gives ContainerInherit and ObjectInherit with InheritOnly, so the
            // rule applies to subfolders and files but not to the directory itself.
            return new FileSystemAccessRule(
                            sid,
                            FileSystemRights.FullControl,
                            (inheritable) ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None,
                            (inheritable) ? PropagationFlags.InheritOnly : PropagationFlags.None,
                            AccessControlType.Allow);
        }

        private static FileSystemAccessRule GetReadAndExecuteAllowRule(SecurityIdentifier sid, bool inheritable)
        {
            return new FileSystemAccessRule(
                            sid,
                            FileSystemRights.ReadAndExecute,
                            (inheritable) ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None,
                            (inheritable) ? PropagationFlags.InheritOnly : PropagationFlags.None,
                            AccessControlType.Allow);
        }

        /// <summary>
        /// Grants create, append, attribute writes and ChangePermissions, but not delete or read.
        /// </summary>
        private static FileSystemAccessRule GetWriteAndChangePermissionsAllowRule(SecurityIdentifier sid, bool inheritable)
        {
            return new FileSystemAccessRule(
                            sid,
                            FileSystemRights.CreateFiles | FileSystemRights.AppendData | FileSystemRights.WriteExtendedAttributes | FileSystemRights.WriteAttributes | FileSystemRights.ChangePermissions,
                            (inheritable) ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None,
                            (inheritable) ? PropagationFlags.InheritOnly : PropagationFlags.None,
                            AccessControlType.Allow);
        }
    }
}
