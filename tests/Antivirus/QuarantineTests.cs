using System.IO;
using AviraLib;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class QuarantineTests
    {
        [Fact]
        public void ADetectedFileIsMovedInListedRestoredAndDeleted()
        {
            using (var local = new LocalEngine())
            {
                string file = local.Write("docs/eicar.com", LocalEngine.Eicar);
                string other = local.Write("other.com", LocalEngine.Eicar);
                var quarantine = local.Engine.Quarantine;

                var moved = quarantine.MoveFileToQuarantine(file, "Eicar-Test-Signature", "virus", true, false);
                quarantine.MoveFileToQuarantine(other, "Eicar-Test-Signature", "virus", true, false);
                Assert.True(moved.Success);
                Assert.False(File.Exists(file));
                Assert.Equal(2, quarantine.GetQuarantimeItems().Count);

                string restored = moved.Item.Restore(local.Folder);
                Assert.Equal(file, restored);
                Assert.Equal(LocalEngine.Eicar, File.ReadAllText(file));
                Assert.True(OnAccessCache.IsWhitelisted(file));

                var left = Assert.Single(quarantine.GetQuarantimeItems());
                Assert.Equal(other, left.OriginalPath);
                left.Delete();
                Assert.Empty(quarantine.GetQuarantimeItems());
            }
        }

        /// <summary>
        /// The stored copy cannot be found by a scan, and a file whose name has been taken again
        /// is restored to the desktop.
        /// </summary>
        [Fact]
        public void StoredFilesAreNotDetectedAndATakenNameRestoresToTheDesktop()
        {
            using (var local = new LocalEngine())
            {
                string file = local.Write("eicar.com", LocalEngine.Eicar);
                string desktop = Path.Combine(local.Folder, "desktop");
                Directory.CreateDirectory(desktop);
                var item = local.Engine.Quarantine.CopyFileToQuarantine(file, "Eicar-Test-Signature", "virus", true);

                Assert.Equal(Avira.SavapiNET.ScanStatus.Clean, local.Engine.ScanFile(Path.Combine(Quarantine.QuarantineDir, item.Id + ".qua"), false).ScanAnswer);
                Assert.Equal(Path.Combine(desktop, "eicar.com"), item.Restore(desktop));
                Assert.Equal(LocalEngine.Eicar, File.ReadAllText(file));
            }
        }
    }
}
