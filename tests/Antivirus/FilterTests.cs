using System.Collections.Generic;
using System.Linq;
using AviraLib;
using Xunit;

namespace Security.Tests.Antivirus
{
    public class FilterTests
    {
        /// <summary>
        /// On-demand and on-access exclusions are kept apart, and the extension selection narrows
        /// what an on-demand scan reads.
        /// </summary>
        [Fact]
        public void OnDemandAndOnAccessExclusionsAndExtensionsApplyApart()
        {
            using (var local = new LocalEngine())
            {
                string inAccessExcluded = local.Write("tools/eicar.com", LocalEngine.Eicar);
                string demandExcluded = local.Write("eicar.com", LocalEngine.Eicar);
                local.Write("notes/eicar.txt", LocalEngine.Eicar);
                Filter.AddFolderToOnAccessExclusions(System.IO.Path.GetDirectoryName(inAccessExcluded));
                Filter.AddFileToOnDemandExclusions(demandExcluded);
                Filter.SetOnDemandFileExtensionSelection(ScanFileExtensionSelection.Smart);

                var found = new List<string>();
                var scanner = local.Scanner(1);
                scanner.ScannerFoundItem += (s, e) => found.Add(e.FilePath);
                scanner.EndCustomScan(scanner.BeginCustomScan(new OnDemandScanInfo { Paths = { local.Folder } }, null));

                Assert.Equal(new[] { inAccessExcluded }, found);
                Assert.True(Filter.IsWhitelistedOnAccessPath(inAccessExcluded, false));
                Assert.False(Filter.IsWhitelistedOnAccessPath(demandExcluded, false));
                Assert.Equal(new[] { demandExcluded }, Filter.GetOnDemandExcludedPaths().ToArray());
                Assert.True(Filter.RemoveFromOnDemandExclusions(demandExcluded, true));
                Assert.False(Filter.RemoveFromOnDemandExclusions(demandExcluded, true));
            }
        }
    }
}
