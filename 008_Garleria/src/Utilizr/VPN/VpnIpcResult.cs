using System;
using System.Runtime.Serialization;

namespace Utilizr.VPN
{
    /// <summary>
    /// The outcome of a VPN service call: ErrorCode 0 is success.
    /// </summary>
    [Serializable]
    [DataContract]
    public class VpnIpcResult
    {
        public const int UNAUTHENTICATED = 5;

        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        public static VpnIpcResult Unauthenticated()
        {
            return new VpnIpcResult { ErrorCode = UNAUTHENTICATED, ErrorMessage = "Not authenticated" };
        }
    }
}
