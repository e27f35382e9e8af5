/*
 * Result of the kill-switch status query, which adds a serialized IsEnabled flag to the inherited
 * error fields.
 */
using System;
using System.Runtime.Serialization;
using Utilizr;
using Utilizr.VPN;
using UiPath.CoreIpc;

namespace Engine.Win.ipc.VPN
{
    [Serializable]
    [DataContract]
    public class KillSwitchStatusResult : VpnIpcResult
    {
        [DataMember]
        public bool IsEnabled { get; set; }

        public KillSwitchStatusResult() : base() { }

        /// <summary>
        /// Hides the base factory so the status call returns its own type, copying only the error
        /// fields, so IsEnabled stays false.
        /// </summary>
        new public static KillSwitchStatusResult Unauthenticated()
        {
            var res = VpnIpcResult.Unauthenticated();
            return new KillSwitchStatusResult()
            {
                ErrorCode = res.ErrorCode,
                ErrorMessage = res.ErrorMessage
            };
        }
    }
}
