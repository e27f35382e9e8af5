/*
 * Gives callers a blocking version of IAntivirusService. Every method calls the asynchronous
 * service method of the same name and waits on it, using Wait() for void calls and Result
 * otherwise, then returns the service's value unchanged. Most calls add a newly constructed
 * Message as the last argument. The status queries IsAntivirusInitialised, IsRealtimeEnabled, the
 * IsRunning scan checks, IsUpdatingVirusDefinitions and GetApiVersion take none. A faulted service
 * task reaches the caller as an AggregateException. The wrapper holds only the service reference,
 * so it does not itself require Authenticate, SetIdentity or InitializeAntivirusSDK to come before
 * other calls.
 */
using System;
using AviraLib;
using System.Collections.Generic;
using Branding.Desktop;
using Utilizr;
using Utilizr.Info;
using Utilizr.IPC;
using Avira.SavapiNET;
using SharedDesktop;
using Utilizr.Logging;
using UiPath.CoreIpc;

namespace Engine.Win.ipc.Antivirus
{
	public class IAntivirusServiceWrapper
	{
		/// <summary>
		/// Set once by the constructor and never null-checked. A null service fails on the first
		/// call.
		/// </summary>
		private IAntivirusService _svc;

		public IAntivirusServiceWrapper(IAntivirusService svc)
		{
			this._svc = svc;
		}

		/// <summary>
		/// The three flags are passed through untouched, and the caller stays blocked for the whole
		/// service-side task.
		/// </summary>
		public void DownloadAviraSDK(bool downloadOnly, bool performDefinitionUpdate, bool wipeCurrentSdk)
		{
			_svc.DownloadAviraSDK(downloadOnly, performDefinitionUpdate, wipeCurrentSdk, new Message()).Wait();
		}

		public void UpdateAviraDefinitions()
		{
			_svc.UpdateAviraDefinitions(new Message()).Wait();
		}

		/// <summary>
		/// The outcome is reported through the returned AvOperationResult. The wrapper neither
		/// inspects it nor throws on it.
		/// </summary>
		public AviraLib.AvOperationResult InitializeAntivirusSDK(bool enableRealtime)
		{
			return _svc.InitializeAntivirusSDK(enableRealtime, new Message()).Result;
		}

		public AviraLib.AvOperationResult ReloadAntivirusSDKWithDriverInstall()
		{
			return _svc.ReloadAntivirusSDKWithDriverInstall(new Message()).Result;
		}

		public void TestReloadAntivirusEngine()
		{
			_svc.TestReloadAntivirusEngine(new Message()).Wait();
		}

		/// <summary>
		/// One of the queries sent without a Message argument.
		/// </summary>
		public bool IsAntivirusInitialised()
		{
			return _svc.IsAntivirusInitialised().Result;
		}

		/// <summary>
		/// broadcast is forwarded as given, and the wrapper adds no notification of its own.
		/// </summary>
		public AviraLib.AvOperationResult EnableRealtimeScanner(bool broadcast)
		{
			return _svc.EnableRealtimeScanner(broadcast, new Message()).Result;
		}

		public AviraLib.AvOperationResult PauseRealtimeScanner(bool broadcast)
		{
			return _svc.PauseRealtimeScanner(broadcast, new Message()).Result;
		}

		public bool IsRealtimeEnabled()
		{
			return _svc.IsRealtimeEnabled().Result;
		}

		public bool HasQuarantineItems()
		{
			return _svc.HasQuarantineItems(new Message()).Result;
		}

		public AviraLib.QuarantineItem[] GetQuarantineItems()
		{
			return _svc.GetQuarantineItems(new Message()).Result;
		}

		/// <summary>
		/// The list form and the single-item form are separate service calls; the list form does
		/// not loop over DeleteQuarantineItem here.
		/// </summary>
		public bool DeleteQuarantineItems(List<AviraLib.QuarantineItem> items)
		{
			return _svc.DeleteQuarantineItems(items, new Message()).Result;
		}

		public bool DeleteQuarantineItem(AviraLib.QuarantineItem item)
		{
			return _svc.DeleteQuarantineItem(item, new Message()).Result;
		}

		/// <summary>
		/// userDesktopPath is forwarded unchanged, and the wrapper does not validate it.
		/// </summary>
		public bool RestoreQuarantineItems(List<AviraLib.QuarantineItem> items, string userDesktopPath)
		{
			return _svc.RestoreQuarantineItems(items, userDesktopPath, new Message()).Result;
		}

		public bool RestoreQuarantineItem(AviraLib.QuarantineItem item, string userDesktopPath)
		{
			return _svc.RestoreQuarantineItem(item, userDesktopPath, new Message()).Result;
		}

		/// <summary>
		/// Returns whatever list the service produces. Nothing here matches the results back to the
		/// input files.
		/// </summary>
		public List<AviraLib.QuarantineResult> MoveFilesToQuarantine(List<AviraLib.MoveQuarantineArgs> files)
		{
			return _svc.MoveFilesToQuarantine(files, new Message()).Result;
		}

		public AviraLib.QuarantineResult MoveFileToQuarantine(AviraLib.MoveQuarantineArgs file)
		{
			return _svc.MoveFileToQuarantine(file, new Message()).Result;
		}

		public AviraLib.QuarantineItem CopyFileToQuarantine(string file, string threatName, string threatType)
		{
			return _svc.CopyFileToQuarantine(file, threatName, threatType, new Message()).Result;
		}

		/// <summary>
		/// scanInfo is forwarded unchanged and the service's AvOperationResult is returned as is.
		/// The quick and custom starters follow the same pattern.
		/// </summary>
		public AviraLib.AvOperationResult StartSystemScan(AviraLib.OnDemandScanInfo scanInfo)
		{
			return _svc.StartSystemScan(scanInfo, new Message()).Result;
		}

		public bool IsRunningSystemScan()
		{
			return _svc.IsRunningSystemScan().Result;
		}

		public AviraLib.AvOperationResult StartQuickScan(AviraLib.OnDemandScanInfo scanInfo)
		{
			return _svc.StartQuickScan(scanInfo, new Message()).Result;
		}

		public bool IsRunningQuickScan()
		{
			return _svc.IsRunningQuickScan().Result;
		}

		public AviraLib.AvOperationResult StartCustomScan(AviraLib.OnDemandScanInfo scanInfo)
		{
			return _svc.StartCustomScan(scanInfo, new Message()).Result;
		}

		public bool IsRunningCustomScan()
		{
			return _svc.IsRunningCustomScan().Result;
		}

		/// <summary>
		/// A separate service query, not computed from the three mode-specific IsRunning checks
		/// above.
		/// </summary>
		public bool IsRunningScan()
		{
			return _svc.IsRunningScan().Result;
		}

		/// <summary>
		/// No scan type is passed, in contrast to the three separate start methods.
		/// </summary>
		public void AbortAnyScan()
		{
			_svc.AbortAnyScan(new Message()).Wait();
		}

		/// <summary>
		/// isPaused is forwarded as is. This method does not toggle the state based on the current
		/// state.
		/// </summary>
		public void PauseResumeAnyScan(bool isPaused)
		{
			_svc.PauseResumeAnyScan(isPaused, new Message()).Wait();
		}

		public bool IsUpdatingVirusDefinitions()
		{
			return _svc.IsUpdatingVirusDefinitions().Result;
		}

		/// <summary>
		/// The process id is forwarded, and the bool reply is the service's answer, unchanged.
		/// </summary>
		public bool SetIdentity(int pid)
		{
			return _svc.SetIdentity(pid, new Message()).Result;
		}

		public DefintionsInfo GetDefinitionVersion()
		{
			return _svc.GetDefinitionVersion(new Message()).Result;
		}

		public void PerformDefinitionUpdate()
		{
			_svc.PerformDefinitionUpdate(new Message()).Wait();
		}

		public Version GetApiVersion()
		{
			return _svc.GetApiVersion().Result;
		}

		public bool AttemptRepairScan(string file)
		{
			return _svc.AttemptRepairScan(file, new Message()).Result;
		}

		public void EnableFolderWatcher(bool enable, string userDownloadsPath)
		{
			_svc.EnableFolderWatcher(enable, userDownloadsPath, new Message()).Wait();
		}

		public AvOperationResult InstallOnAccessDriver()
		{
			return _svc.InstallOnAccessDriver(new Message()).Result;
		}

		/// <summary>
		/// On-demand and on-access exclusions are separate lists with separate getters and setters.
		/// </summary>
		public IEnumerable<string> GetOnDemandExcludedPaths()
		{
			return _svc.GetOnDemandExcludedPaths(new Message()).Result;
		}

		public IEnumerable<string> GetOnDemandExcludedFiles()
		{
			return _svc.GetOnDemandExcludedFiles(new Message()).Result;
		}

		public IEnumerable<string> GetOnDemandExcludedFolders()
		{
			return _svc.GetOnDemandExcludedFolders(new Message()).Result;
		}

		public bool AddFilesOnDemandExclusions(string file)
		{
			return _svc.AddFilesOnDemandExclusions(file, new Message()).Result;
		}

		public bool AddFoldersOnDemandExclusions(string folder)
		{
			return _svc.AddFoldersOnDemandExclusions(folder, new Message()).Result;
		}

		/// <summary>
		/// isFile is forwarded to the service together with the path. The on-access counterpart
		/// takes the same flag.
		/// </summary>
		public bool RemovePathOnDemandExclusions(string path, bool isFile)
		{
			return _svc.RemovePathOnDemandExclusions(path, isFile, new Message()).Result;
		}

		public string[] GetOnDemandFileExtensionsCustom()
		{
			return _svc.GetOnDemandFileExtensionsCustom(new Message()).Result;
		}

		public bool SetOnDemandFileExtensionsCustom(string[] extensions)
		{
			return _svc.SetOnDemandFileExtensionsCustom(extensions, new Message()).Result;
		}

		public bool SetOnDemandFileExtensionSelection(ScanFileExtensionSelection selection)
		{
			return _svc.SetOnDemandFileExtensionSelection(selection, new Message()).Result;
		}

		public ScanFileExtensionSelection GetOnDemandFileExtensionSelection()
		{
			return _svc.GetOnDemandFileExtensionSelection(new Message()).Result;
		}

		public IEnumerable<string> GetOnAccessExcludedPaths()
		{
			return _svc.GetOnAccessExcludedPaths(new Message()).Result;
		}

		public IEnumerable<string> GetOnAccessExcludedFiles()
		{
			return _svc.GetOnAccessExcludedFiles(new Message()).Result;
		}

		public IEnumerable<string> GetOnAccessExcludedFolders()
		{
			return _svc.GetOnAccessExcludedFolders(new Message()).Result;
		}

		public IEnumerable<string> GetOnAccessExcludedProcesses()
		{
			return _svc.GetOnAccessExcludedProcesses(new Message()).Result;
		}

		public bool AddFilesOnAccessExclusions(string file)
		{
			return _svc.AddFilesOnAccessExclusions(file, new Message()).Result;
		}

		public bool AddFoldersOnAccessExclusions(string folder)
		{
			return _svc.AddFoldersOnAccessExclusions(folder, new Message()).Result;
		}

		public bool AddProcessesOnAccessExclusions(string process)
		{
			return _svc.AddProcessesOnAccessExclusions(process, new Message()).Result;
		}

		public bool RemovePathOnAccessExclusions(string path, bool isFile)
		{
			return _svc.RemovePathOnAccessExclusions(path, isFile, new Message()).Result;
		}

		public bool RemoveProcessOnAccessExclusions(string process)
		{
			return _svc.RemoveProcessOnAccessExclusions(process, new Message()).Result;
		}

		public string[] GetOnAccessFileExtensionsCustom()
		{
			return _svc.GetOnAccessFileExtensionsCustom(new Message()).Result;
		}

		/// <summary>
		/// Unlike SetOnDemandFileExtensionsCustom, the on-access setter carries a
		/// refreshScannerSelection flag, which is forwarded unchanged.
		/// </summary>
		public bool SetOnAccessFileExtensionsCustom(string[] extensions, bool refreshScannerSelection)
		{
			return _svc.SetOnAccessFileExtensionsCustom(extensions, refreshScannerSelection, new Message()).Result;
		}

		public bool SetOnAccessFileExtensionSelection(ScanFileExtensionSelection selection)
		{
			return _svc.SetOnAccessFileExtensionSelection(selection, new Message()).Result;
		}

		/// <summary>
		/// Both filter arrays go to the service as given, including null or empty arrays.
		/// </summary>
		public void SetScanCompleteNotifyFilter(string[] pathFilter, string[] extensionFilter)
		{
			_svc.SetScanCompleteNotifyFilter(pathFilter, extensionFilter, new Message()).Wait();
		}

		public ScanFileExtensionSelection GetOnAccessFileExtensionSelection()
		{
			return _svc.GetOnAccessFileExtensionSelection(new Message()).Result;
		}

		public bool SetOnAccessDefaultDetectedAction(PELSAREXScanAction action)
		{
			return _svc.SetOnAccessDefaultDetectedAction(action, new Message()).Result;
		}

		public PELSAREXScanAction GetOnAccessDefaultDetectedAction()
		{
			return _svc.GetOnAccessDefaultDetectedAction(new Message()).Result;
		}

		public void RegisterWSC()
		{
			_svc.RegisterWSC(new Message()).Wait();
		}

		public void UpdateWscState()
		{
			_svc.UpdateWscState(new Message()).Wait();
		}

		public void StopPSVCForUpdates()
		{
			_svc.StopPSVCForUpdates(new Message()).Wait();
		}

		/// <summary>
		/// Each Set...Enabled call returns an AvOperationResult rather than a bool, unlike the
		/// exclusion setters.
		/// </summary>
		public AviraLib.AvOperationResult SetOnAccessApcEnabled(bool enable)
		{
			return _svc.SetOnAccessApcEnabled(enable, new Message()).Result;
		}

		public void RefreshApcKey()
		{
			_svc.RefreshApcKey(new Message()).Wait();
		}

		public AviraLib.AvOperationResult SetOnDemandApcEnabled(bool enable)
		{
			return _svc.SetOnDemandApcEnabled(enable, new Message()).Result;
		}

		public AviraLib.AvOperationResult SetOnAccessScanArchives(bool value)
		{
			return _svc.SetOnAccessScanArchives(value, new Message()).Result;
		}

		public AviraLib.AvOperationResult SetVerboseLoggingEnabled(bool value)
		{
			return _svc.SetVerboseLoggingEnabled(value, new Message()).Result;
		}

		public void RefreshApcMax()
		{
			_svc.RefreshApcMax(new Message()).Wait();
		}

		public AviraLib.DefinitionUpdateInterval GetDefinitionUpdateInterval()
		{
			return _svc.GetDefinitionUpdateInterval(new Message()).Result;
		}

		/// <summary>
		/// interval is forwarded as given, and the bool reply comes straight from the service.
		/// </summary>
		public bool SetDefinitionUpdateInterval(AviraLib.DefinitionUpdateInterval interval)
		{
			return _svc.SetDefinitionUpdateInterval(interval, new Message()).Result;
		}

		/// <summary>
		/// The token is sent as is and the AuthResult is returned unchanged. No result is stored in
		/// this wrapper.
		/// </summary>
		public AuthResult Authenticate(string token)
		{
			return _svc.Authenticate(token, new Message()).Result;
		}
	}

	public static class AntivirusServiceExtensions
    {
	    /// <summary>
	    /// Creates a new wrapper on each call; there is no caching.
	    /// </summary>
	    public static IAntivirusServiceWrapper Wrapper(this IAntivirusService svc)
	    {
		    return new IAntivirusServiceWrapper(svc);
	    }

    }
}
