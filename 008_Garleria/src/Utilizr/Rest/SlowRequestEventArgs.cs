using System;

namespace Utilizr.Rest
{
    public class SlowRequestEventArgs : EventArgs
    {
        public string RequestEndpoint { get; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public long RequestTime { get; }

        public SlowRequestEventArgs(string requestEndpoint, long requestTime)
        {
            RequestEndpoint = requestEndpoint;
            RequestTime = requestTime;
        }
    }
}
