/*
 * Carries a whitelist or blacklist back to the caller; Error is set and Urls left null when the
 * lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Engine.Win.ipc.UrlBlock
{
    [Serializable]
    public class GetListResult
    {
        [DataMember]
        public List<string> Urls { get; set; }
        [DataMember]
        public UrlBlockerServiceExeption Error { get; set; }
    }
}
