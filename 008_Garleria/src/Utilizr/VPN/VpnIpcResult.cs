using System;
using System.Runtime.Serialization;

namespace Utilizr.VPN
{
    /// <summary>
    /// Marked for both binary and data-contract serialization. Data contracts carry only DataMember
    /// properties.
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
