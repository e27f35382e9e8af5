/*
 * A JSON-serialisable record of a scanned file's path with its threat name and type. Exists
 * returns false instead of throwing on any file-system error.
 */
using System;
using Newtonsoft.Json;

namespace SharedDesktop.Model
{
	[Serializable]
	public class AVCachedResultItem
	{
		[JsonProperty(PropertyName = "filePath")]
		public string FilePath { get; set; }

		[JsonProperty(PropertyName = "threatName")]
		public string ThreatName { get; set; }

		[JsonProperty(PropertyName = "threatType")]
		public string ThreatType { get; set; }

		public bool Exists()
		{
			try
			{
				return System.IO.File.Exists(FilePath);
			}
			catch { }
			return false;
		}
	}
}
