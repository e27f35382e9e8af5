/*
 * Reports a whitelist or blacklist edit: whether it applied, whether the entry already existed,
 * which domain changed, and any error.
 */
using System;
using System.Runtime.Serialization;

namespace Engine.Win.ipc.UrlBlock
{
    [Serializable]
    public class UserDomainsModificationResult
    {
        [DataMember]
        public bool ChangeApplied { get; set; }
        [DataMember]
        public bool AlreadyExists { get; set; }
        [DataMember]
        public UrlBlockerServiceExeption Error { get; set; }
        [DataMember]
        public string ModifiedDomain { get; set; }
    }
}
