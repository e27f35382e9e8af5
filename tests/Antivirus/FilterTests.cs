using System.IO;
using System.Linq;
using AviraLib;
using Utilizr;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class FilterTests
    {
        [Fact]
        public void OnDemandAndOnAccessExclusionsAndExtensionsApplyApart()
        {
            TestEnvironment.Use();
            // The filter file is deleted and reloaded so the exclusions start empty.
            File.Delete(Path.Combine(AppInfo.DataDirectory, "AntivirusFilter.json"));
            Loadable<FilterConfig>.ReloadInstance();
            string folder = Path.Combine(AppInfo.DirectoryRootPath, "filter");
            string inAccessExcluded = Path.Combine(folder, "tools", "eicar.com"), demandExcluded = Path.Combine(folder, "eicar.com");
            Filter.AddFolderToOnAccessExclusions(Path.GetDirectoryName(inAccessExcluded));
            Filter.AddFileToOnDemandExclusions(demandExcluded);
            Filter.SetOnDemandFileExtensionSelection(ScanFileExtensionSelection.Smart);

            // Each list applies only to its own scan mode, so the on-access folder exclusion does
            // not stop an on-demand scan, and the reverse.
            Assert.True(Filter.IsScannedOnDemand(inAccessExcluded));
            Assert.False(Filter.IsScannedOnDemand(demandExcluded));
            // With the Smart selection, a .txt file is expected to be skipped on demand.
            Assert.False(Filter.IsScannedOnDemand(Path.Combine(folder, "notes", "eicar.txt")));
            Assert.False(Filter.IsScannedOnAccess(inAccessExcluded));
            Assert.True(Filter.IsScannedOnAccess(demandExcluded));
            Assert.Equal(new[] { demandExcluded }, Filter.GetOnDemandExcludedPaths().ToArray());
            Assert.True(Filter.RemoveFromOnDemandExclusions(demandExcluded, true));
            // A second removal finds nothing to remove and returns false.
            Assert.False(Filter.RemoveFromOnDemandExclusions(demandExcluded, true));
        }
    }
}
