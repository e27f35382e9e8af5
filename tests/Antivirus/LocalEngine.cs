using System;
using System.IO;
using System.Threading;
using Avira.SavapiNET;
using AviraLib;
using Utilizr;
using Utilizr.Info;

namespace Security.Tests.Antivirus
{
    /// <summary>
    /// An engine set up as the service sets it up, on an sdk folder holding definitions and a
    /// licence written by the test, with a folder of the test's files that is watched on access.
    /// </summary>
    internal sealed class LocalEngine : IDisposable
    {
        public static string Eicar => @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-" + "TEST-FILE!$H+H*";

        public string Folder { get; }
        public AviraLib.Antivirus Engine { get; }

        public LocalEngine()
        {
            TestEnvironment.Use();
            Folder = Path.Combine(AppInfo.DirectoryRootPath, "av-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            OnAccessSession.WatchedFolders.Clear();
            OnAccessSession.WatchedFolders.Add(Folder);
            Directory.CreateDirectory(Savapi.SavapiSdkBinPath);
            File.WriteAllText(Path.Combine(Savapi.SavapiSdkBinPath, "defs.vdf"), "definitions");
            File.WriteAllText(Path.Combine(Savapi.SavapiSdkBinPath, "licence.key"), "test licence");
            foreach (var file in new[] { "AntivirusConfig.json", "AntivirusFilter.json", "OnAccessCache.json" })
                File.Delete(Path.Combine(AppInfo.DataDirectory, file));
            Loadable<AntivirusConfig>.ReloadInstance();
            Loadable<FilterConfig>.ReloadInstance();
            Loadable<OnAccessCacheItems>.ReloadInstance();
            if (Directory.Exists(Quarantine.QuarantineDir))
                Directory.Delete(Quarantine.QuarantineDir, true);

            Engine = new AviraLib.Antivirus(sdkProduct: 1, setWhitelist: false, lowestScanSeverity: false, apcIsAllowed: false, testModeDetectionThreshold: 0);
            Engine.Initialize();
        }

        public string Write(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public OnDemandScanner Scanner(int threads)
        {
            var scanner = new OnDemandScanner(Engine, threads);
            scanner.ExcludedDirectories.Add(Quarantine.QuarantineDir);
            scanner.ExcludedDirectories.AddRange(Quarantine.QuarantineDirLinks);
            scanner.ExcludedDirectories.Add(AppInfo.AppDirectory);
            return scanner;
        }

        public static void Wait(WaitHandle handle, int ms = 10000)
        {
            if (!handle.WaitOne(ms))
                throw new TimeoutException();
        }

        public void Dispose()
        {
            Engine.EndUninitialize(Engine.BeginUninitialize());
            Directory.Delete(Folder, true);
        }
    }
}
