using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace EDCommon
{
	public static class ShortcutHelper
	{
		private const int STGM_READ = 0;
		private const int MAX_PATH = 260;

		[ComImport]
		[Guid("00021401-0000-0000-C000-000000000046")]
		private class ShellLink
		{
		}

		[ComImport]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("000214F9-0000-0000-C000-000000000046")]
		private interface IShellLinkW
		{
			void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
		}

		/// <summary>
		/// Returns the shortcut's target path, or lnkPath itself when loading or reading the link
		/// fails.
		/// </summary>
		public static string GetTargetPath(string lnkPath)
		{
			object link = null;
			try
			{
				link = new ShellLink();
				((IPersistFile)link).Load(lnkPath, STGM_READ);

				// The buffer holds MAX_PATH characters, and its capacity is passed as the length.
				var target = new StringBuilder(MAX_PATH);
				((IShellLinkW)link).GetPath(target, target.Capacity, IntPtr.Zero, 0);
				return target.ToString();
			}
			catch (Exception)
			{
				return lnkPath;
			}
			finally
			{
				// Releases the COM object at once rather than at finalization.
				if (link != null)
					Marshal.ReleaseComObject(link);
			}
		}
	}
}
