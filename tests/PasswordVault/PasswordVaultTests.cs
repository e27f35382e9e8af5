using System;
using System.IO;
using System.Threading;
using PasswordManager;
using PWM;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.PasswordVault
{
    public class PasswordVaultTests : IDisposable
    {
        private const string MASTER_PASSWORD = "correct horse battery";

        /// <summary>
        /// Each test gets its own vault directory, so no earlier vault or backup can be picked up.
        /// </summary>
        public PasswordVaultTests()
        {
            TestEnvironment.Use();
            var directory = Path.Combine(AppInfo.DirectoryRootPath, "Password Vault", Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            PwdManager.Configure(directory);
            PwdManager.SetMasterPassword(MASTER_PASSWORD);
        }

        public void Dispose()
        {
            PwdManager.UnConfigure();
        }

        [Fact]
        public void TheStoredVaultHoldsNoPlainTextAndOpensOnlyWithTheMasterPassword()
        {
            PwdManager.AddEntry(new VaultEntry { Title = "Work mail", Url = "https://mail.example", UserName = "alice@example.org", Password = "s3cret-Pa55" });
            PwdManager.Lock();
            // Locking drops the decrypted entries from memory as well as closing the vault.
            Assert.Empty(PwdManager.Entries);

            var stored = File.ReadAllText(PwdManager.VaultPath);
            foreach (var text in new[] { "Work mail", "mail.example", "alice@example.org", "s3cret-Pa55" })
                Assert.DoesNotContain(text, stored);

            Assert.False(PwdManager.Unlock("wrong password"));
            Assert.True(PwdManager.IsLocked);

            Assert.True(PwdManager.Unlock(MASTER_PASSWORD));
            var entry = Assert.Single(PwdManager.Entries);
            Assert.Equal("alice@example.org", entry.UserName);
            Assert.Equal("s3cret-Pa55", entry.Password);

            PwdManager.Backup();
            // Exactly one backup is expected because the vault directory is new for each test.
            var backup = Assert.Single(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(PwdManager.VaultPath), "Backups")));
            // The backup holds the same encrypted text as the vault, so it too contains no plain
            // text.
            Assert.Equal(stored, File.ReadAllText(backup));
        }

        [Fact]
        public void AnOpenVaultWarnsThenLocksAfterItsTimeoutUnlessTheAppHoldsItOff()
        {
            var timeout = PwdAutoLock.Timeout;
            var warningTime = PwdAutoLock.WarningTime;
            var warnings = 0;
            var holdOff = true;
            var locked = new ManualResetEventSlim();
            EventHandler onWarning = (s, e) => warnings++;
            // The first check refuses the lock and clears holdOff, and the second allows it. One
            // refusal therefore costs a second warning, which gives the count of 2 below.
            EventHandler<CanLockCheckEventArgs> onCheck = (s, e) => { e.InLockableState = !holdOff; holdOff = false; };
            EventHandler onLocked = (s, e) => locked.Set();
            PwdAutoLock.ShowWarning += onWarning;
            PwdAutoLock.CanLockCheck += onCheck;
            PwdManager.Locked += onLocked;
            try
            {
                PwdAutoLock.Timeout = TimeSpan.FromMilliseconds(300);
                PwdAutoLock.WarningTime = TimeSpan.FromMilliseconds(100);
                // The timer is restarted so the shortened times take effect now rather than after
                // the old timeout.
                PwdAutoLock.InvalidateAutoLock();

                Assert.True(locked.Wait(5000));
                Assert.True(PwdManager.IsLocked);
                Assert.Equal(2, warnings);
                Assert.False(holdOff);
            }
            finally
            {
                PwdAutoLock.ShowWarning -= onWarning;
                PwdAutoLock.CanLockCheck -= onCheck;
                PwdManager.Locked -= onLocked;
                // Timeout and warning time are static, so they are restored here for the other
                // tests.
                PwdAutoLock.Timeout = timeout;
                PwdAutoLock.WarningTime = warningTime;
            }
        }
    }
}
