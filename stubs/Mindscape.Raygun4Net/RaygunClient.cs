// Stand-in for Mindscape.Raygun4Net, the crash reporting client, which no registry serves here.
// It asks its handlers for the grouping key of each report, as the client does, and sends nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mindscape.Raygun4Net
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
        }

        public bool IsAnonymous { get; set; }
        public string FullName { get; set; }
        public string UUID { get; set; }
    }

    public class RaygunCustomGroupingKeyEventArgs : EventArgs
    {
        public RaygunCustomGroupingKeyEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
        public string CustomGroupingKey { get; set; }
    }

    public class RaygunClient
    {
        public RaygunClient(string apiKey)
        {
        }

        public string ApplicationVersion { get; set; }
        public RaygunIdentifierMessage UserInfo { get; set; }

        public event EventHandler<RaygunCustomGroupingKeyEventArgs> CustomGroupingKey;

        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
            CustomGroupingKey?.Invoke(this, new RaygunCustomGroupingKeyEventArgs(exception));
        }
    }
}
