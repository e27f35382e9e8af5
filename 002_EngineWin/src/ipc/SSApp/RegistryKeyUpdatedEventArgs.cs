/*
 * Defines data-contract event arguments that carry a registry key path and a value of that key;
 * only KeyPath and Value are marked DataMember, so only those two take part in data-contract
 * serialization.
 */
using System;

namespace Engine.Win.ipc.SSApp
{
    [System.Runtime.Serialization.DataContract]
    public abstract class RegistryKeyUpdatedEventArgs<T> : EventArgs
    {
        [System.Runtime.Serialization.DataMember]
        public string KeyPath { get; set; }
        [System.Runtime.Serialization.DataMember]
        public T Value { get; set; }

        public RegistryKeyUpdatedEventArgs(string keyPath, T value)
        {
            KeyPath = keyPath;
            Value = value;
        }
    }

    public class AnonymousLoginRegistryKeyUpdatedEventArgs : RegistryKeyUpdatedEventArgs<bool>
    {
        /// <summary>
        /// The inAutoLoginMode flag becomes the inherited Value.
        /// </summary>
        public AnonymousLoginRegistryKeyUpdatedEventArgs(string keyPath, bool inAutoLoginMode) : base(keyPath, inAutoLoginMode)
        {
        }
    }
}
