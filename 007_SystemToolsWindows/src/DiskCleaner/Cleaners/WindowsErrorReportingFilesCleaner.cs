/*
 * Scans Windows error reporting locations in two phases and reports files through the base
 * cleaner's scanned and found counters and events. StartScanWork first fills the shared
 * _directories and _files queues with dump folders, built from environment paths and from data
 * paths read from registry subkeys, plus an explicit dump file. It then runs StartWorkerDumps
 * workers, which turn each folder into its files and pass each file to ProcessDumps for an
 * extension and reparse-point check. After clearing both queues it seeds the report archive's
 * child folders and runs StartWorkerReports workers, which walk the whole subtree through the
 * queue and report every non-reparse file via ProcessReportFile. Workers share the queues and
 * coordinate ending through the base worker-state flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EDCommon;
using Microsoft.Win32;
using Utilizr;
using Utilizr.Async;
using Utilizr.Collections;
using Utilizr.FileSystem;
using Utilizr.Info;
using Utilizr.Logging;
using Utilizr.Windows;

namespace SystemToolsWindows.DiskCleaner.Cleaners
{
    public class WindowsErrorReportingFilesCleaner : AbstractCleaner
    {
        private const string WER_DIRECTORY = @"Microsoft\Windows\WER\ReportArchive";
        private readonly ConcurrentQueue<string> _files;
        private readonly ConcurrentQueue<string> _directories;

        /// <summary>
        /// Each is expanded once at type initialisation and reused by every scan; GetDumpFolders
        /// and ExplicitDumpFiles combine them with relative paths.
        /// </summary>
        private static readonly string _envVarWinDir = Environment.ExpandEnvironmentVariables(ResourceStrings.ED());
        private static readonly string _envVarSystemRoot = Environment.ExpandEnvironmentVariables(ResourceStrings.Ed());
        private static readonly string _envVarAllUsersProfile = Environment.ExpandEnvironmentVariables(ResourceStrings.EE());

        public override DiskCleanerType CleanerType
        {
            get { return DiskCleanerType.WINDOWS_ERROR_REPORTING_FILES; }
        }

        /// <summary>
        /// Rebuilt on each read and yields at most one path: the file under the Windows directory,
        /// and only if it exists at that moment.
        /// </summary>
        private IEnumerable<string> ExplicitDumpFiles
        {
            get
            {
                List<string> files = new List<string>();

                //rebootdump
                FileInfo agentRebootInfo = new FileInfo(Path.Combine(_envVarWinDir, ResourceStrings.dx()));
                if(agentRebootInfo.Exists)
                    files.Add(agentRebootInfo.FullName);

                return files;
            }
        }

        public WindowsErrorReportingFilesCleaner()
        {
            _files = new ConcurrentQueue<string>();
            _directories = new ConcurrentQueue<string>();
        }

		/// <summary>
		/// Collects candidate folders without checking that they exist; QueueChildFiles skips
		/// missing ones later. An exception is logged and the folders added before it are still
		/// returned, so a registry failure keeps the first two entries.
		/// </summary>
		private static IList<string> GetDumpFolders(DiskCleanerInfo info)
        {
            List<string> dumpFolders = new List<string>();

            try
            {
                //Service with LocalSystem Account Profile
                dumpFolders.Add(Path.Combine(_envVarSystemRoot, ResourceStrings.dY()));

                //User Profile
                dumpFolders.Add(Path.Combine(info.UserLocalAppDataPath, ResourceStrings.dy()));

                // XP or lower gets only the all-users folder; later systems get data paths read
                // from the registry instead.
                if(Platform.IsXPOrLower)
                {
                    //AllUsers Profile
                    dumpFolders.Add(Path.Combine(_envVarAllUsersProfile, ResourceStrings.dZ()));
                }
                else
                {
                    //Specific Applications Defaults
                    dumpFolders.AddRange(ApplicationSpecificLocations(info.UserSID));
                }
                
            }
            catch(Exception e)
            {
                Log.Exception(string.Format(ResourceStrings.an(), DiskCleanerManagement.LogCat, DiskCleanerType.WINDOWS_ERROR_REPORTING_FILES), e, ResourceStrings.b());
            }

            return dumpFolders;
        }

        private static IList<string> ApplicationSpecificLocations(string userSID)
        {
            List<string> items = new List<string>();

            // On a 64-bit OS the 64-bit view (false) is read first and the 32-bit view second, so
            // both registry views contribute; otherwise only the call with the 32-bit flag runs.
            if (Platform.Is64BitOS)
            {
                items.AddRange(ApplicationSpecificLocations(userSID, false));
            }

            items.AddRange(ApplicationSpecificLocations(userSID, true));

            return items;
        }

        /// <summary>
        /// Opens each of three key sections for the given user SID and registry view, and collects
        /// one string value from every direct subkey.
        /// </summary>
        private static IList<string> ApplicationSpecificLocations(string userSID, bool regView32Bit)
        {
            List<string> items = new List<string>();
            List<string> regKeys = new List<string>();

            regKeys.Add(ResourceStrings.dz());
            regKeys.Add(ResourceStrings.EA());
            regKeys.Add(ResourceStrings.Ea());

            //Windows Error Reporting Key Sections

            foreach (string regKeySection in regKeys)
            {
                using (RegistryKey werKey = RegistryHelper.GetKeyFromPath(regKeySection, regView32Bit, userSID, false))
                {
                    // A section missing from this view is skipped rather than ending the whole
                    // lookup.
                    if (werKey == null)
                        continue;

                    foreach (string werKeyName in werKey.GetSubKeyNames())
                    {
                        using (RegistryKey werProjKey = werKey.OpenSubKeyWow6432(werKeyName, false, regView32Bit))
                        {
                            // The ?. and the as cast turn a subkey that cannot be opened, a
                            // missing value or a non-string value into null, which the empty check
                            // then drops.
                            string dataPath = werProjKey?.GetValue(ResourceStrings.EB()) as string;
                            if (!string.IsNullOrEmpty(dataPath))
                            {
                                items.Add(dataPath);
                            }
                        }
                    }
                }
            }

            return items;
        }

		/// <summary>
		/// Queues are filled before workers start, because a worker that finds both queues empty
		/// marks itself finished, and the worker loop checks GetIsAllWorkersStateFinished.
		/// </summary>
		protected override void StartScanWork(DiskCleanerInfo info)
		{
		    _files.Enqueue(ExplicitDumpFiles);
            _directories.Enqueue(GetDumpFolders(info));
		    StartAndWaitOnWorkers(info, StartWorkerDumps);

            // Clears leftovers, such as items still queued when StopWork ended the dump workers,
            // so the report workers never handle them.
            _files.Clear();
		    _directories.Clear();

		    // Only the archive's child folders are seeded, so files sitting directly in the
		    // archive folder are never queued; a missing archive ends the scan after the dump
		    // phase.
		    string userReportArchivePath = Path.Combine(info.UserLocalAppDataPath, ResourceStrings.Eb());
		    if (!Directory.Exists(userReportArchivePath))
		    {
                Log.Info(LogCat, ResourceStrings.EC(), userReportArchivePath);
		        return;
		    }

            _directories.Enqueue(FileSystem.GetChildFolders(userReportArchivePath));
            StartAndWaitOnWorkers(info, StartWorkerReports);
        }

        /// <summary>
        /// Adds the direct subfolders of one directory to _directories; report workers call it on
        /// each folder they dequeue, which extends the walk one level at a time below the seed
        /// folders.
        /// </summary>
        private void QueueChildFolders(string directory)
        {
            // Returns early once a stop is requested, and WaitUntilResumed runs before any disk
            // access, so a paused scan enqueues no new work.
            if (StopWork)
            {
                Log.Info(LogCat, ResourceStrings.dj(), CleanerType, StopWork);
                return;
            }

            WaitUntilResumed();

            // A folder that does not exist returns quietly; access-denied errors are logged at
            // Verbose level, and other exceptions at the default level.
            try
            {
                DirectoryInfo probePath = new DirectoryInfo(directory);
                if (!probePath.Exists)
                {
                    return;
                }

                _directories.Enqueue(FileSystem.GetChildFolders(directory));
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, ResourceStrings.b());
            }
        }

        /// <summary>
        /// Same guards as QueueChildFolders, but puts the directory's files into _files for a
        /// worker to process.
        /// </summary>
        private void QueueChildFiles(string directory)
        {
            if (StopWork)
            {
                Log.Info(LogCat, ResourceStrings.dj(), CleanerType, StopWork);
                return;
            }

            WaitUntilResumed();

            try
            {
                DirectoryInfo probePath = new DirectoryInfo(directory);
                if (!probePath.Exists)
                {
                    return;
                }

                _files.Enqueue(FileSystem.GetChildFiles(directory));
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, ResourceStrings.b());
            }
        }

        /// <summary>
        /// Worker body for the dump phase, run once per worker index. Each pass can take one folder
        /// and one file. Taking either marks the worker busy, and only a pass that got neither
        /// marks it finished and sleeps 1000 ms. With two workers and one queued folder, worker 0
        /// takes it and stays busy while worker 1 idles. Worker 0 then queues the files and both
        /// pick them up, and once both queues stay empty both mark finished and the loop ends.
        /// </summary>
        private void StartWorkerDumps(int index)
        {
            while (!StopWork && !GetIsAllWorkersStateFinished())
            {
                // The empty check at the end of the pass treats a null or empty directory and file
                // as nothing dequeued.
                string directory, file;

                if (_directories.TryDequeue(out directory))
                {
                    SetWorkerState(index, false);

                    // Only the folder's files are queued; subfolders of dump folders are not
                    // descended into in this phase.
                    try
                    {
                        //find all the directory content
                        QueueChildFiles(directory);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, ResourceStrings.b());
                    }
                }

                if (_files.TryDequeue(out file))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        ProcessDumps(file);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, ResourceStrings.b());
                    }
                }

                if (StringEx.IsNullOrEmpty(directory) && StringEx.IsNullOrEmpty(file))
                {
                    SetWorkerState(index, true);
                    Sleeper.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Counts every file it opens as scanned, then counts it as found only when its extension
        /// equals a ResourceStrings value, ignoring case, and it is not a reparse point. A
        /// 4096-byte file with a matching extension adds 1 item and 4096 bytes to both scanned and
        /// found totals; with any other extension it adds only to the scanned totals.
        /// </summary>
        private void ProcessDumps(string file)
        {
            if (StopWork)
            {
                Log.Info(LogCat, ResourceStrings.dp(), CleanerType, ResourceStrings.ag(), StopWork);
                return;
            }

            WaitUntilResumed();

	        if (file == null)
	        {
	            Log.Info(LogCat, ResourceStrings.ds(), CleanerType);
	            return;
	        }

	        // Starts as -1 so that the finally block passes that value to OpenPathFinished if
	        // OpenPath throws before setting the handle.
	        IntPtr openHandle = new IntPtr(-1);

            try
            {
                Win32.WIN32_FIND_DATAW data = file.OpenPath(out openHandle);

                //scanned information
                lock (ITEM_SCANNED_LOCK)
                {
                    // The instance counters and RunningTotals are updated together inside the lock
                    // so that increments from concurrent workers are not lost.
                    ItemScannedCount++;
                    RunningTotals.Scanned++;

                    ItemScannedByteCount += data.GetSize();
                    RunningTotals.ScannedBytes += data.GetSize();

                    OnItemScanned(file, data.GetSize(), 1L);
                }

                //specific check
                if (!ResourceStrings.Ec().Equals(data.GetExtension(), StringComparison.OrdinalIgnoreCase))
                    return;

                // Reparse points, such as symbolic links or junctions, are counted as scanned but
                // never reported as found.
                if ((data.dwFileAttributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    return;

                lock (ITEM_FOUND_LOCK)
                {
                    ItemsFoundCount++;
                    RunningTotals.Found++;

                    ItemsFoundByteCount += data.GetSize();
                    RunningTotals.FoundBytes += data.GetSize();

                    OnItemFound(file, data.GetSize(), 1L);
                }
            }
            catch(Exception e)
            {
                Log.Exception(LogCat, e, ResourceStrings.b());
            }
            finally
            {
                file.OpenPathFinished(openHandle);
            }
		}

        /// <summary>
        /// Worker body for the report phase, using the same busy and finished protocol as
        /// StartWorkerDumps. Each dequeued folder queues both its subfolders and its files, so a
        /// single seed folder grows into a walk of its whole subtree.
        /// </summary>
        private void StartWorkerReports(int index)
        {
            while (!StopWork && !GetIsAllWorkersStateFinished())
            {
                string directory, file;

                if (_directories.TryDequeue(out directory))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        QueueChildFolders(directory);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, ResourceStrings.b());
                    }

                    // Runs in its own try even if listing subfolders failed, so a folder whose
                    // subfolders cannot be read still has its files processed.
                    try
                    {
                        QueueChildFiles(directory);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, ResourceStrings.b());
                    }
                }

                if (_files.TryDequeue(out file))
                {
                    SetWorkerState(index, false);

                    try
                    {
                        ProcessReportFile(file);
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
                    }
                    catch (Exception e)
                    {
                        Log.Exception(LogCat, e, ResourceStrings.b());
                    }
                }

                if (StringEx.IsNullOrEmpty(directory) && StringEx.IsNullOrEmpty(file))
                {
                    SetWorkerState(index, true);
                    Sleeper.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Unlike ProcessDumps there is no extension filter: every non-reparse file in the archive
        /// tree is reported as found, with the same -1 handle start and the same locking.
        /// </summary>
        private void ProcessReportFile(string file)
        {
            if (StopWork)
            {
                Log.Info(LogCat, ResourceStrings.dp(), CleanerType, ResourceStrings.ag(), StopWork);
                return;
            }
            WaitUntilResumed();

            IntPtr openHandle = new IntPtr(-1);
            try
            {
                Win32.WIN32_FIND_DATAW data = file.OpenPath(out openHandle);

                //scanned information
                lock (ITEM_SCANNED_LOCK)
                {
                    ItemScannedCount++;
                    RunningTotals.Scanned++;

                    ItemScannedByteCount += data.GetSize();
                    RunningTotals.ScannedBytes += data.GetSize();

                    OnItemScanned(file, data.GetSize(), 1L);
                }

                //specific check
                if ((data.dwFileAttributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                    return;

                lock (ITEM_FOUND_LOCK)
                {
                    ItemsFoundCount++;
                    RunningTotals.Found++;

                    ItemsFoundByteCount += data.GetSize();
                    RunningTotals.FoundBytes += data.GetSize();

                    OnItemFound(file, data.GetSize(), 1L);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Exception(Utilizr.Logging.LoggingLevel.Verbose, LogCat, e, ResourceStrings.b());
            }
            catch (Exception e)
            {
                Log.Exception(LogCat, e, ResourceStrings.b());
            }
            finally
            {
                file.OpenPathFinished(openHandle);
            }
        }
    }
}
