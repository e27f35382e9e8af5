using System.IO;
using Utilizr.Info;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    internal static class TestEnvironment
    {
        static TestEnvironment()
        {
            AppInfo.AppName = "SecurityTests";
            // Each test run starts without leftover files.
            if (Directory.Exists(AppInfo.DirectoryRootPath))
                Directory.Delete(AppInfo.DirectoryRootPath, true);
        }

        /// <summary>
        /// Empty on purpose: calling it runs the static constructor's one-time setup.
        /// </summary>
        public static void Use()
        {
        }
    }
}
