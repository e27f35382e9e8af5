using System;

namespace Utilizr.Rest
{
    public class SlowRequestEventArgs : EventArgs
    {
        public string RequestEndpoint { get; }

        /// <summary>
        /// Elapsed milliseconds, timed from before the body is written.
        /// </summary>
        public long RequestTime { get; }

        public SlowRequestEventArgs(string requestEndpoint, long requestTime)
        {
            RequestEndpoint = requestEndpoint;
            RequestTime = requestTime;
        }
    }
}
