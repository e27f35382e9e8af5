// Stand-in for Avira.SavapiNET, the .NET wrapper of the antivirus scanning engine SDK (a host
// library, not rebuilt here). Only the members the project calls. Its one signature is the
// standard EICAR test string: a file (or, with archive scanning, a zip entry) whose content holds
// it is reported infected, every other file clean. It has no cloud (APC) and no repair.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Avira.SavapiNET
{
    public static class Savapi
    {
        // Kept in pieces so this source file is not itself taken for the test file.
        private static readonly byte[] Signature = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-" + "ANTIVIRUS-TEST-FILE!$H+H*");

        private static volatile bool _initialized;

        /// <summary>
        /// The folder of the engine's own files (licence, definitions, updater): the sdk folder of
        /// the host program.
        /// </summary>
        public static string SavapiSdkBinPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AntivirusService", "sdk");

        public static Version ApiVersion => typeof(Savapi).Assembly.GetName().Version;

        public static Version DefinitionsVersion
        {
            get
            {
                DateTime newest = Directory.GetFiles(SavapiSdkBinPath, "*.vdf").Select(File.GetLastWriteTimeUtc).DefaultIfEmpty().Max();
                return new Version(newest.Year, newest.Month, newest.Day, newest.Hour * 100 + newest.Minute);
            }
        }

        public static void Initialize(uint product, bool detectAllSeverities)
        {
            if (!Directory.Exists(SavapiSdkBinPath) || Directory.GetFiles(SavapiSdkBinPath, "*.vdf").Length == 0)
                throw new SavapiException(Status.FailedToOpenFile, "No definitions in " + SavapiSdkBinPath);
            _initialized = true;
        }

        public static void Uninitialize()
        {
            _initialized = false;
        }

        public static FileStatusData ScanFile(string path, bool scanArchives, bool useApc)
        {
            if (!_initialized)
                throw new InvalidOperationException("The engine is not initialized");

            bool infected;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                infected = Contains(stream);
            if (!infected && scanArchives && path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    using (var zip = ZipFile.OpenRead(path))
                        infected = zip.Entries.Any(e => { using (var s = e.Open()) return Contains(s); });
                }
                catch (InvalidDataException)
                {
                }
            }

            return new FileStatusData
            {
                FilePath = path,
                ScanAnswer = infected ? ScanStatus.Infected : ScanStatus.Clean,
                ThreatName = infected ? "Eicar-Test-Signature" : null,
                ThreatType = infected ? "virus" : null,
            };
        }

        private static bool Contains(Stream stream)
        {
            var buffer = new byte[81920 + Signature.Length];
            int kept = 0, read;
            while ((read = stream.Read(buffer, kept, buffer.Length - kept)) > 0)
            {
                int length = kept + read;
                for (int i = 0; i + Signature.Length <= length; i++)
                {
                    int j = 0;
                    while (j < Signature.Length && buffer[i + j] == Signature[j])
                        j++;
                    if (j == Signature.Length)
                        return true;
                }
                kept = Math.Min(length, Signature.Length - 1);
                Buffer.BlockCopy(buffer, length - kept, buffer, 0, kept);
            }
            return false;
        }
    }

    public enum ScanStatus
    {
        Clean,
        Infected,
    }

    public class FileStatusData
    {
        public string FilePath { get; set; }
        public ScanStatus ScanAnswer { get; set; }
        public string ThreatName { get; set; }
        public string ThreatType { get; set; }
    }

    public enum Status
    {
        FailedToOpenFile,
        EngineNotLicensed,
        InvalidMD5Checksum,
        MissingSignature,
    }

    public class SavapiException : Exception
    {
        public Status Code { get; }

        public SavapiException(Status code, string message) : base(message)
        {
            Code = code;
        }
    }

    public enum UpdateResult
    {
        Failed = -1,
        Success = 0,
        NothingUpdated = 1,
    }

    public class UpdateFinishedEventArgs : EventArgs
    {
        public UpdateResult Result { get; }

        public UpdateFinishedEventArgs(UpdateResult result)
        {
            Result = result;
        }
    }
}
