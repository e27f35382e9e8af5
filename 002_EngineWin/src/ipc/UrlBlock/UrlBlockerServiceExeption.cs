/*
 * Serializable error carrier returned over IPC in place of a thrown exception; it holds only a
 * message.
 */
using System;
using System.Runtime.Serialization;

namespace Engine.Win.ipc.UrlBlock
{
    [Serializable]
    public class UrlBlockerServiceExeption  
    {
        [DataMember]
        public string Message { get; set; }

        public UrlBlockerServiceExeption(string message)
        {
            Message = message;
        }
    }
}
