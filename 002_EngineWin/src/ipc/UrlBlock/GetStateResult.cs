/*
 * Carries the blocker's on/off state back to the caller, with Error set if the read fails.
 */
using System;
using System.Runtime.Serialization;

namespace Engine.Win.ipc.UrlBlock
{
    [Serializable]
    public class GetStateResult
    {
        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public UrlBlockerServiceExeption Error { get; set; }
    }
}
