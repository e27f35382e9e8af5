/*
 * Adds, removes and relabels three shell context-menu entries under HKEY_CLASSES_ROOT, one each
 * for files, folders and drives, and each entry runs the branded launcher executable.
 * CreateContextMenus and RemoveContextMenus are the public entry points. Each wraps its registry
 * work so that any exception is logged and swallowed rather than thrown to the caller. Every key
 * path is a base constant plus Config.Instance.BrandName, so creation, deletion and relabelling
 * only match up while the brand name stays the same. A static constructor ties the caption to the
 * locale-changed event, so existing entries follow language switches.
 */
using Microsoft.Win32;
using Utilizr.Info;
using Utilizr.Logging;
using System;
using Branding.Desktop;
using System.IO;
using Utilizr;

namespace Engine.Win.ContextMenu
{
    public static class ContextMenuHelper
    {
	    private const bool ENABLE_CONTEXT_MENU_SCANS = true;

        /// <summary>
        /// Written as the multi-select model value of all three entries.
        /// </summary>
        const string MULTI_SELECT_MODEL = "Single";

        /// <summary>
        /// Runs once, before the class is first used, so captions follow locale changes only after
        /// some member of this class has been touched. The handler is never detached.
        /// </summary>
        static ContextMenuHelper()
        {
            GetText.L.LocaleChanged += (s, e) => { InvalidateLocale(); };
        }

        public static void CreateContextMenus()
        {
            try { CreateContextMenuRegistryKeys(); }
            catch (Exception e) { Log.Exception(e); }
        }

        public static void RemoveContextMenus()
        {
            try { DeleteContextMenuRegistryKeys(); }
            catch (Exception e) { Log.Exception(e); }
        }

        private static void CreateContextMenuRegistryKeys()
        {
	        // For a brand name of Acme this yields <AppDirectory>\Acme_launcher.exe. The same path
	        // serves as both the icon and the command target of every entry.
	        string launcherPath = Path.Combine(AppInfo.AppDirectory, Config.Instance.BrandName + "_launcher.exe");

	        // System Scan (file extension)
	        using (RegistryKey root = Registry.ClassesRoot.CreateSubKey(HO.ContextMenu.LegacyBaseRegKeyJapFile + Config.Instance.BrandName))
            {
                // This caption is recomputed later by InvalidateLocale. CreateSubKey opens a key
                // that already exists, so running this method again overwrites the values instead
                // of failing.
                root.SetValue(HO.ContextMenu.Empty, GetScanText());
                root.SetValue(HO.ContextMenu.Icon, String.Concat(HO.ContextMenu.QuotationMark, launcherPath, HO.ContextMenu.QuotationMark));
                root.SetValue(HO.ContextMenu.MultiSelectModel, ContextMenuHelper.MULTI_SELECT_MODEL);
                root.SetValue(HO.ContextMenu.Position, HO.ContextMenu.Impartial);
                root.SetValue(HO.ContextMenu.SubCommands, HO.ContextMenu.Empty);
                root.SetValue(HO.ContextMenu.CommandStateSync, HO.ContextMenu.Empty);

                using (RegistryKey command = root.CreateSubKey(HO.ContextMenu.Command))
                {
                    command.SetValue(HO.ContextMenu.Empty, String.Concat(HO.ContextMenu.QuotationMark, launcherPath, HO.ContextMenu.ProtectedExecutableArguments));
                }
            }

            // System Scan (Folder)
            using (RegistryKey root = Registry.ClassesRoot.CreateSubKey(HO.ContextMenu.LegacyBaseRegKeyFolder + Config.Instance.BrandName))
            {
                root.SetValue(HO.ContextMenu.Empty, GetScanText());
                root.SetValue(HO.ContextMenu.Icon, String.Concat(HO.ContextMenu.QuotationMark, launcherPath, HO.ContextMenu.QuotationMark));
                root.SetValue(HO.ContextMenu.MultiSelectModel, ContextMenuHelper.MULTI_SELECT_MODEL);
                root.SetValue(HO.ContextMenu.Position, HO.ContextMenu.Impartial);
                root.SetValue(HO.ContextMenu.SubCommands, HO.ContextMenu.Empty);
                root.SetValue(HO.ContextMenu.CommandStateSync, HO.ContextMenu.Empty);

                using (RegistryKey command = root.CreateSubKey(HO.ContextMenu.Command))
                {
					// Unlike the file entry, the folder and drive commands insert
					// HO.ContextMenu.Folder between the launcher path and the arguments.
					command.SetValue(HO.ContextMenu.Empty, String.Concat(HO.ContextMenu.QuotationMark, launcherPath, HO.ContextMenu.Folder, HO.ContextMenu.ProtectedExecutableArguments));
                }
			}

	        // System Scan (Drive)
	        using (RegistryKey root = Registry.ClassesRoot.CreateSubKey(HO.ContextMenu.LegacyBaseRegKeyDrive + Config.Instance.BrandName))
            {
                root.SetValue(HO.ContextMenu.Empty, GetScanText());
                root.SetValue(HO.ContextMenu.Icon, String.Concat(HO.ContextMenu.QuotationMark, launcherPath, HO.ContextMenu.QuotationMark));
                root.SetValue(HO.ContextMenu.MultiSelectModel, ContextMenuHelper.MULTI_SELECT_MODEL);
                // The drive entry sets no Position value, unlike the file and folder entries.
                root.SetValue(HO.ContextMenu.SubCommands, HO.ContextMenu.Empty);
                root.SetValue(HO.ContextMenu.CommandStateSync, HO.ContextMenu.Empty);

                using (RegistryKey command = root.CreateSubKey(HO.ContextMenu.Command))
                {
					command.SetValue(HO.ContextMenu.Empty, String.Concat(HO.ContextMenu.QuotationMark, launcherPath, HO.ContextMenu.Folder, HO.ContextMenu.ProtectedExecutableArguments));
                }
			}
        }

        private static void DeleteContextMenuRegistryKeys()
        {
            // Passing false makes a missing key a no-op, so removal can be called when the menus
            // were never created or were already removed.
            Registry.ClassesRoot.DeleteSubKeyTree(HO.ContextMenu.LegacyBaseRegKeyDrive + Config.Instance.BrandName, false);
            Registry.ClassesRoot.DeleteSubKeyTree(HO.ContextMenu.LegacyBaseRegKeyFolder + Config.Instance.BrandName, false);
            Registry.ClassesRoot.DeleteSubKeyTree(HO.ContextMenu.LegacyBaseRegKeyJapFile + Config.Instance.BrandName, false);
        }

        /// <summary>
        /// Formats the brand name into the localised scanning caption for the current language.
        /// </summary>
        private static string GetScanText()
        {
            return GetText.L._(LEGACY.ANTI_VIRUS_SCANNING, Config.Instance.BrandName);
        }

        private static void InvalidateLocale()
        {
            try
            {
                // OpenSubKey returns null for an entry that does not exist, so only entries
                // already created get a new caption and nothing is recreated here. A failure on
                // one key skips the remaining keys, because all three share one try block.
                using (RegistryKey root = Registry.ClassesRoot.OpenSubKey(HO.ContextMenu.LegacyBaseRegKeyJapFile + Config.Instance.BrandName, true))
                {
                    if (root != null)
                        root.SetValue(HO.ContextMenu.Empty, GetScanText());
                }
                using (RegistryKey root = Registry.ClassesRoot.OpenSubKey(HO.ContextMenu.LegacyBaseRegKeyFolder + Config.Instance.BrandName, true))
                {
                    if (root != null)
                        root.SetValue(HO.ContextMenu.Empty, GetScanText());
                }
                using (RegistryKey root = Registry.ClassesRoot.OpenSubKey(HO.ContextMenu.LegacyBaseRegKeyDrive + Config.Instance.BrandName, true))
                {
                    if (root != null)
                        root.SetValue(HO.ContextMenu.Empty, GetScanText());
                }
            }
            catch (Exception e) { Log.Exception(e); }
        }
    }
}
