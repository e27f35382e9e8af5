using System.Collections.Generic;
using System.IO;
using CyleRia.Api.Requests;
using Engine.Win.Update;
using Security.Tests.Shared;
using SharedDesktop;
using SharedDesktop.SoftwareUpdate;
using Utilizr.Info;
using Xunit;

namespace Security.Tests.Engine
{
    public class UpdateHandlerTests
    {
        [Fact]
        public void AnUpdateFailingAfterTheFilesAreReplacedRollsThemBack()
        {
            TestEnvironment.Use();
            string probe = Path.Combine(AppInfo.AppDirectory, "rollback-probe.txt");
            // The probe holds the old version and the zip holds the new one, so the content shows
            // which copy ended up in place.
            File.WriteAllText(probe, "5.15.69");
            using (var local = new Local())
            {
                Local.Zip(Path.Combine(local.Root, "releases", "live", "5.16.0.zip"), ("rollback-probe.txt", "5.16.0"));
                // This empty trigger file is expected to make the update fail after the files are
                // replaced, forcing the rollback path.
                File.WriteAllText(Files.UpdaterTriggerFileReplaceRollbackPath, "");
                var handler = new WinUpdateHandler();
                var statuses = new List<UpdateProgressStatus>();
                handler.UpdateStatusChanged += (u, p, status) => statuses.Add(status);
                try
                {
                    Assert.Throws<UpdateException>(() => handler.Update(new VersionItem { version = "5.16.0", url = local.Api.BaseUrl + "/updates/live/5.16.0.zip" }, true));

                    Assert.Equal("5.15.69", File.ReadAllText(probe));
                    // The replaced new file is left renamed with a .delete. suffix rather than
                    // removed.
                    string replaced = Assert.Single(Directory.GetFiles(AppInfo.AppDirectory, "rollback-probe.txt.delete.*"));
                    Assert.Equal("5.16.0", File.ReadAllText(replaced));
                    Assert.Contains(UpdateProgressStatus.AppFilesReplaceFailed, statuses);
                    // The failure must stop the update before the registry step, and IsUpdating
                    // must be cleared afterwards.
                    Assert.DoesNotContain(UpdateProgressStatus.AppRegistryUpdate, statuses);
                    Assert.False(Updates.Instance.IsUpdating);
                }
                finally
                {
                    // The trigger and every probe copy are removed so a later run does not start
                    // from a failed state.
                    File.Delete(Files.UpdaterTriggerFileReplaceRollbackPath);
                    foreach (var file in Directory.GetFiles(AppInfo.AppDirectory, "rollback-probe.txt*"))
                        File.Delete(file);
                }
            }
        }
    }
}
