using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace EDCommon
{
	/// <summary>
	/// Reads Windows shortcut (.lnk) files through the shell's ShellLink COM object.
	/// </summary>
	public static class ShortcutHelper
	{
		private const int STGM_READ = 0;
		private const int MAX_PATH = 260;

		[ComImport]
		[Guid("00021401-0000-0000-C000-000000000046")]
		private class ShellLink
		{
		}

		/// <summary>
		/// Only the first method of the interface is declared: the vtable order up to it is all COM
		/// needs.
		/// </summary>
		[ComImport]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("000214F9-0000-0000-C000-000000000046")]
		private interface IShellLinkW
		{
			void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
		}

		/// <summary>
		/// The path the shortcut points at; the shortcut's own path when it cannot be read.
		/// </summary>
		public static string GetTargetPath(string lnkPath)
		{
			object link = null;
			try
			{
				link = new ShellLink();
				((IPersistFile)link).Load(lnkPath, STGM_READ);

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
				if (link != null)
					Marshal.ReleaseComObject(link);
			}
		}
	}
}
