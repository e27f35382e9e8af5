/*
 * Turns an on-demand scan mode into its localised display name. The fast, deep and custom modes
 * each map to a catalogue string looked up through GetText.L, and any other mode yields an empty
 * string.
 */
using AviraLib;
using Branding.Desktop;

namespace Engine.Win.ipc.Antivirus
{
	public static class PELSAREXOnDemandScanModeExtensions
	{
		public static string ToFriendlyScanName(this PELSAREXOnDemandScanMode mode)
		{
			switch (mode)
			{
				case PELSAREXOnDemandScanMode.PELSAREX_SCAN_MODE_FAST:
					return GetText.L._(LEGACY.SystemScan.FAST_CHECK);
				case PELSAREXOnDemandScanMode.PELSAREX_SCAN_MODE_DEEP:
					return GetText.L._(LEGACY.SystemScan.DEEP_CHECK);
				case PELSAREXOnDemandScanMode.PELSAREX_SCAN_MODE_CUSTOM:
					return GetText.L._(LEGACY.SystemScan.CUSTOM_FOLDER);
			}
			return string.Empty;
		}
	}
}
