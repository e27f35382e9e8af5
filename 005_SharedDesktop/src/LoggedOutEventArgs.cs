using System;

namespace SharedDesktop
{
    public class LoggedOutEventArgs : EventArgs
    {
        public LogoutReason Reason { get; }

        /// <summary>
        /// Null unless the logout was given a message, as it is for API errors.
        /// </summary>
        public string Message { get; }

        public LoggedOutEventArgs(LogoutReason reason, string message)
        {
            Reason = reason;
            Message = message;
        }
    }
}
