using System;

namespace SharedDesktop
{
    public class LoggedOutEventArgs : EventArgs
    {
        public LogoutReason Reason { get; }

        /// <summary>
        /// What the account service said, when it caused the logout.
        /// </summary>
        public string Message { get; }

        public LoggedOutEventArgs(LogoutReason reason, string message)
        {
            Reason = reason;
            Message = message;
        }
    }
}
