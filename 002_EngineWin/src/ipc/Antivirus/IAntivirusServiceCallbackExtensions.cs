/*
 * Turns the task-returning IAntivirusServiceCallbacks interface into a blocking one. Every method
 * forwards its arguments unchanged to the callback of the same name and waits for the returned
 * task: void methods use Wait(), and methods that return a scan action use Result. As a result, a
 * failing callback reaches the caller as an AggregateException. The Wrapper extension builds a new
 * wrapper around any callbacks instance, and the wrapper keeps only that reference and no other
 * state.
 */
using AviraLib;
using Utilizr.Logging;
using SharedDesktop;
using System;
using Branding.Desktop;

namespace Engine.Win.ipc.Antivirus
{
	public class IAntivirusServiceCallbackWrapper
	{
		/// <summary>
		/// Not checked for null. A null value only fails on the first forwarded call.
		/// </summary>
		private IAntivirusServiceCallbacks _cb;

		public IAntivirusServiceCallbackWrapper(IAntivirusServiceCallbacks callbacks)
		{
			_cb = callbacks;
		}

		public void SystemScanProgressCallback(AviraLib.ScanProgressEventArgs systemScanProgressArgs)
		{
			// The caller is held until the receiving side finishes handling this report, so a
			// caller reporting in a loop cannot send the next report before this one returns.
			_cb.SystemScanProgressCallback(systemScanProgressArgs).Wait();
		}

		public void QuickScanProgressCallback(AviraLib.ScanProgressEventArgs quickScanProgressArgs)
		{
			_cb.QuickScanProgressCallback(quickScanProgressArgs).Wait();
		}

		public void CustomScanProgressCallback(AviraLib.ScanProgressEventArgs customScanProgressArgs)
		{
			_cb.CustomScanProgressCallback(customScanProgressArgs).Wait();
		}

		public void SystemScanItemFound(AviraLib.ScanItemFoundArgs item)
		{
			_cb.SystemScanItemFound(item).Wait();
		}

		public void QuickScanItemFound(AviraLib.ScanItemFoundArgs item)
		{
			_cb.QuickScanItemFound(item).Wait();
		}

		public void CustomScanItemFound(AviraLib.ScanItemFoundArgs item)
		{
			_cb.CustomScanItemFound(item).Wait();
		}

		public void SafeFileScanComplete(AviraLib.SafeFileNotificationArgs item)
		{
			_cb.SafeFileScanComplete(item).Wait();
		}

		public void SystemScanComplete(AvOperationResult result)
		{
			_cb.SystemScanComplete(result).Wait();
		}

		public void QuickScanComplete(AvOperationResult result)
		{
			_cb.QuickScanComplete(result).Wait();
		}

		public void CustomScanComplete(AvOperationResult result)
		{
			_cb.CustomScanComplete(result).Wait();
		}

		/// <summary>
		/// Result blocks until the receiver chooses a scan action. defaultAction is only passed
		/// along, and the wrapper never substitutes it.
		/// </summary>
		public AviraLib.PELSAREXScanAction DummyRealtimeScannerFileDetectedCallback(AviraLib.ScanItemFoundArgs args, AviraLib.PELSAREXScanAction defaultAction)
		{
			return _cb.DummyRealtimeScannerFileDetectedCallback(args, defaultAction).Result;
		}

		/// <summary>
		/// timeLimit is forwarded unchanged. The wrapper itself applies no timeout, so Result waits
		/// as long as the callback task takes.
		/// </summary>
		public AviraLib.PELSAREXScanAction RealtimeScannerFileDetectedCallback(AviraLib.ScanItemFoundArgs args, int timeLimit)
		{
			return _cb.RealtimeScannerFileDetectedCallback(args, timeLimit).Result;
		}

		public void BroadcastRealtimeStateFromService(bool isRealtimeEnabled, AvOperationResult resultInfo)
		{
			_cb.BroadcastRealtimeStateFromService(isRealtimeEnabled, resultInfo).Wait();
		}

		public void RealtimeScannerFileAutoHandledCallback(AviraLib.ScanItemFoundArgs args, AviraLib.PELSAREXScanAction withAction)
		{
			_cb.RealtimeScannerFileAutoHandledCallback(args, withAction).Wait();
		}

		public void QuarantineUpdatedCallback()
		{
			_cb.QuarantineUpdatedCallback().Wait();
		}

		public void QuarantineDeleteProgressCallback(AviraLib.QuarantineProgressEventArgs args)
		{
			_cb.QuarantineDeleteProgressCallback(args).Wait();
		}

		public void QuarantineRestoreProgressCallback(AviraLib.QuarantineProgressEventArgs args)
		{
			_cb.QuarantineRestoreProgressCallback(args).Wait();
		}

		public void DefinitionUpdateStartedCallback()
		{
			_cb.DefinitionUpdateStartedCallback().Wait();
		}

		public void DefinitionUpdateFailedCallback(int error, string errorMessage)
		{
			_cb.DefinitionUpdateFailedCallback(error, errorMessage).Wait();
		}

		public void DefinitionUpdateCompletedCallback()
		{
			_cb.DefinitionUpdateCompletedCallback().Wait();
		}

		public void ApcActionNotification(Avira.SavapiNET.ApcScanData apcScanData)
		{
			_cb.ApcActionNotification(apcScanData).Wait();
		}

		public void TestModeActivated()
		{
			_cb.TestModeActivated().Wait();
		}

		public void RebootRequired()
		{
			_cb.RebootRequired().Wait();
		}

		public void OnSDKDownloadProgress(double progress, SDKDownloader.SDKStatus status)
		{
			_cb.OnSDKDownloadProgress(progress, status).Wait();
		}

		public void OnSDKDownloadComplete()
		{
			_cb.OnSDKDownloadComplete().Wait();
		}

		public void OnSDKDownloadError(string error, string stackTrace)
		{
			_cb.OnSDKDownloadError(error, stackTrace).Wait();
		}

		public void OnAviraDefinitionsProgress(double progress, SDKDownloader.SDKStatus status)
		{
			_cb.OnAviraDefinitionsProgress(progress, status).Wait();
		}

		public void OnAviraDefinitionsComplete()
		{
			_cb.OnAviraDefinitionsComplete().Wait();
		}

		/// <summary>
		/// The exception object itself is forwarded rather than only its message, unlike
		/// OnSDKDownloadError, which takes text and a stack trace.
		/// </summary>
		public void OnAviraDefinitionsError(Exception ex)
		{
			_cb.OnAviraDefinitionsError(ex).Wait();
		}
	}

	public static class AntivirusServiceCallbackExtesnions
	{
		/// <summary>
		/// Allocates a new wrapper on each call; instances are not cached or shared.
		/// </summary>
		public static IAntivirusServiceCallbackWrapper Wrapper(this IAntivirusServiceCallbacks cb)
		{
			return new IAntivirusServiceCallbackWrapper(cb);
		}
	}
}
