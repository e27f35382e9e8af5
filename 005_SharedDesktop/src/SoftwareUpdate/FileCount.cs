/*
 * Counts the files and subdirectories beneath a folder, not the folder itself, by recursing into
 * each subdirectory. Count resets the shared counter before walking, and CountFiles runs the count
 * on a fresh instance.
 */
using System.IO;

namespace SharedDesktop.SoftwareUpdate
{
	public class FileCount
	{
		private int counter;

		void GetDirectoryAndFileCount(string dir)
		{
			string[] entries = Directory.GetFileSystemEntries(dir);
			foreach (string entry in entries)
			{
				if (Directory.Exists(entry))
				{
					counter++;
					GetDirectoryAndFileCount(entry);
				}
				else
				{
					counter++;
				}
			}
		}

		public int Count(string dir)
		{
			counter = 0;
			GetDirectoryAndFileCount(dir);
			return counter;
		}

		public static int CountFiles(string dir)
		{
			return new FileCount().Count(dir);
		}
	}
}
