/*
 * Converts between raw socket address buffers from NFAPI, SocketAddress, IPEndPoint and "ip:port"
 * text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using nfapinet;

namespace Engine.Win.UrlBlock
{

    public class NFUtil
    {
        /// <summary>
        /// A null buffer yields an empty IPv4 address. Otherwise byte 0 is taken as the address
        /// family and the first 28 bytes are copied, so a shorter buffer throws.
        /// </summary>
        public static SocketAddress ConvertAddress(byte[] buf)
        {
            if (buf == null)
                return new SocketAddress(AddressFamily.InterNetwork);

            SocketAddress addr = new SocketAddress((AddressFamily)buf[0], 28);
            for (int i = 0; i < 28; i++)
                addr[i] = buf[i];

            return addr;
        }

        public static IPEndPoint ConvertEndpoint(byte[] buf)
        {
            return ConvertEndpoint(ConvertAddress(buf));
        }

        public static IPEndPoint ConvertEndpoint(SocketAddress addr)
        {
            IPEndPoint e;

            // Create only accepts an address of its own family, so the template endpoint is chosen
            // to match.
            if (addr.Family == AddressFamily.InterNetworkV6)
                e = new IPEndPoint(IPAddress.IPv6None, 0);
            else
                e = new IPEndPoint(0, 0);

            e = (IPEndPoint)e.Create(addr);

            return e;
        }

        public static string AddressToString(SocketAddress addr)
        {
            IPEndPoint e;

            if (addr.Family == AddressFamily.InterNetworkV6)
                e = new IPEndPoint(IPAddress.IPv6None, 0);
            else
                e = new IPEndPoint(0, 0);

            e = (IPEndPoint)e.Create(addr);

            return e.ToString();
        }

        public static IPEndPoint StringToAddress(string saddr)
        {
            int pos = saddr.LastIndexOf(':');
            if (pos > 0)
            {
                IPAddress ip = IPAddress.Parse(saddr.Substring(0, pos));
                ushort port = Convert.ToUInt16(saddr.Substring(pos + 1, saddr.Length - pos - 1));

                return new IPEndPoint(ip, port);
            }

            return null;
        }

        public static byte[] StringToBuffer(string str)
        {
            return Encoding.GetEncoding("utf-8").GetBytes(str);
        }
    }
}
