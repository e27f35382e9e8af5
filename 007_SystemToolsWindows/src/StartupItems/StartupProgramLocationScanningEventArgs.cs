/*
 * Progress report for scanning startup locations: the location being scanned and the Scanned
 * count, both plain settable properties serialized as a data contract.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SystemToolsWindows.StartupItems
{
	[Serializable]
	[DataContract]
	[DebuggerDisplay("Location = {Location}, Scanned = {Scanned}")]
	public class StartupProgramLocationScanningEventArgs : EventArgs
	{
		[DataMember]
		public string Location { get; set; }
		[DataMember]
		public long Scanned { get; set; }
	}
}
