using System;
using Newtonsoft.Json;

namespace SharedDesktop.SoftwareUpdate
{
	[SerializableAttribute]
	public class UpdateTransaction
	{
		[JsonPropertyAttribute]
		public string SourceFile { get; set; }

		[JsonPropertyAttribute]
		public string BackupFile { get; set; } // this is the file created by the update manager, not user selected.

		public UpdateTransaction(string sourceFile, string backupFile)
		{
			SourceFile = sourceFile;
			BackupFile = backupFile;
		}
	}
}
