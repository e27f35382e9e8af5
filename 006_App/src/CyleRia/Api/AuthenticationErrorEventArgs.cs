using System;

namespace CyleRia.Api
{
    /// <summary>
    /// The API refused a call for want of a valid sign-in: Code is the HTTP status, Message what
    /// the service said.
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
