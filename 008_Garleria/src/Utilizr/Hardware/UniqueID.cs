using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Utilizr.Crypto;

namespace Utilizr.Hardware
{
    public static class UniqueID
    {
        /// <summary>
        /// The same for every run on one machine: a hash of its name and of the hardware
        /// addresses of its network adapters.
        /// </summary>
        public static string GenerateUniqueHardwareID()
        {
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(m => m.Length > 0)
                .OrderBy(m => m, StringComparer.Ordinal);
            return Hash.MD5(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + string.Join(",", macs)));
        }
    }
}
