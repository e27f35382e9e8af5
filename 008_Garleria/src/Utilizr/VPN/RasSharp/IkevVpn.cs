using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Utilizr.VPN.RasSharp
{
    public class IkevVpn
    {
        private const int ERROR_BUFFER_TOO_SMALL = 603;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RASDEVINFO
        {
            public int dwSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
            public string szDeviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            public string szDeviceName;
        }

        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RasEnumDevices([In, Out] RASDEVINFO[] devices, ref int size, ref int count);

        /// <summary>
        /// Throws Win32Exception if device enumeration fails, and NotSupportedException if no
        /// device name contains "IKEv2".
        /// </summary>
        public IkevVpn()
        {
            int size = 0, count = 0;
            // This first call passes no buffer and only learns the count. ERROR_BUFFER_TOO_SMALL
            // is the expected result here.
            int result = RasEnumDevices(null, ref size, ref count);
            var devices = new RASDEVINFO[count];
            if (result == ERROR_BUFFER_TOO_SMALL && count > 0)
            {
                // RAS reads dwSize from the first element to know which structure layout the
                // caller uses.
                devices[0].dwSize = Marshal.SizeOf(typeof(RASDEVINFO));
                result = RasEnumDevices(devices, ref size, ref count);
            }
            if (result != 0 && result != ERROR_BUFFER_TOO_SMALL)
                throw new System.ComponentModel.Win32Exception(result);

            if (!devices.Any(d => d.szDeviceName != null && d.szDeviceName.IndexOf("IKEv2", StringComparison.OrdinalIgnoreCase) >= 0))
                throw new NotSupportedException("No IKEv2 device is installed.");
        }
    }
}
