using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using Utilizr.Crypto;

namespace Utilizr.Hardware
{
    public static class UniqueID
    {
        public static string GenerateUniqueHardwareID()
        {
            // Loopback and empty addresses are dropped and the rest sorted, so adapter order does
            // not change the ID.
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(m => m.Length > 0)
                .OrderBy(m => m, StringComparer.Ordinal);
            return Hash.MD5(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + string.Join(",", macs)));
        }
    }
}
