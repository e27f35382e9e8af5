using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PasswordManager;

namespace PWM
{
    public static class PwdManager
    {
        private const string VAULT_FILE = "vault.dat";
        private const string BACKUP_FOLDER = "Backups";

        private static readonly object _sync = new object();
        private static string _directory;
        private static Vault _vault;

        public static event EventHandler Locked;
        public static event EventHandler Unlocked;
        public static event EventHandler BrowserExtensionInvalidated;

        /// <summary>
        /// No vault held in memory means locked; Configure to a new folder and UnConfigure both
        /// leave this state.
        /// </summary>
        public static bool IsLocked => _vault == null;

        public static bool IsMasterPasswordConfigured => _directory != null && File.Exists(VaultPath);

        public static string VaultPath => _directory == null ? null : Path.Combine(_directory, VAULT_FILE);

        public static List<VaultEntry> Entries
        {
            get
            {
                // Returns a copy, so callers can enumerate while entries are added; a locked vault
                // yields an empty list.
                lock (_sync)
                    return _vault?.Entries.ToList() ?? new List<VaultEntry>();
            }
        }

        public static void Configure(string directory)
        {
            // Switching folders locks first, so an open vault never outlives the folder it came
            // from.
            if (_directory != directory)
                Lock();
            _directory = directory;
        }

        public static void UnConfigure()
        {
            Lock();
            _directory = null;
        }

        public static void SetMasterPassword(string masterPassword)
        {
            lock (_sync)
            {
                // Refuses to overwrite an existing vault file.
                if (_directory == null || IsMasterPasswordConfigured)
                    throw new InvalidOperationException("The vault folder is not configured or already has a master password");
                _vault = Vault.Create(VaultPath, masterPassword);
            }
            // Events fire outside _sync, so handlers may call back into this class.
            OnUnlocked();
        }

        public static bool Unlock(string masterPassword)
        {
            lock (_sync)
            {
                if (!IsMasterPasswordConfigured)
                    return false;
                // Null means the password did not open the file; the vault stays locked.
                var vault = Vault.Open(VaultPath, masterPassword);
                if (vault == null)
                    return false;
                _vault = vault;
            }
            OnUnlocked();
            return true;
        }

        public static void Lock()
        {
            lock (_sync)
            {
                // Repeat calls raise Locked only once.
                if (_vault == null)
                    return;
                _vault = null;
            }
            // IsLocked is now true, so this stops the auto-lock timer.
            PwdAutoLock.InvalidateAutoLock();
            Locked?.Invoke(null, EventArgs.Empty);
        }

        public static void AddEntry(VaultEntry entry)
        {
            lock (_sync)
            {
                if (_vault == null)
                    throw new InvalidOperationException("The vault is locked");
                _vault.Entries.Add(entry);
                // Every add rewrites the whole vault file.
                _vault.Save();
            }
            // Activity restarts the auto-lock countdown.
            PwdAutoLock.InvalidateAutoLock();
        }

        public static void Backup()
        {
            lock (_sync)
            {
                if (!IsMasterPasswordConfigured)
                    throw new InvalidOperationException("There is no vault to back up");
                var folder = Path.Combine(_directory, BACKUP_FOLDER);
                Directory.CreateDirectory(folder);
                // Names carry UTC time to the second; a second backup within the same second
                // overwrites the first.
                File.Copy(VaultPath, Path.Combine(folder, $"vault-{DateTime.UtcNow:yyyyMMdd-HHmmss}.dat"), true);
            }
        }

        private static void OnUnlocked()
        {
            PwdAutoLock.InvalidateAutoLock();
            Unlocked?.Invoke(null, EventArgs.Empty);
        }
    }
}
