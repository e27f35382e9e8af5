using System;

namespace CyleRia.Api
{
    /// <summary>
    /// Passes the numeric code and message of a failed authentication to event handlers.
    /// </summary>
    public class AuthenticationErrorEventArgs : EventArgs
    {
        public int Code { get; }

        public string Message { get; }

        public AuthenticationErrorEventArgs(int code, string message)
        {
            Code = code;
            Message = message;
        }
    }
}
