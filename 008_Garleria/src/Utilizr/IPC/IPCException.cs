using System;

namespace Utilizr.IPC
{
    /// <summary>
    /// Used for remote errors, missing methods and closed connections; it carries only text.
    /// </summary>
    public class IPCException : Exception
    {
        public IPCException(string message)
            : base(message)
        {
        }
    }
}
