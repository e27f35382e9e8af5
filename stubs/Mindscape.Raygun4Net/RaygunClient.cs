// Stand-in for Mindscape.Raygun4Net, the crash reporting client, which no registry serves here.
// It records the reports it is given, with the grouping key its handlers choose, and sends
// nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mindscape.Raygun4Net
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
            Identifier = user;
        }

        public string Identifier { get; set; }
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

    public class RaygunReport
    {
        public Exception Exception { get; set; }
        public string GroupingKey { get; set; }
        public IList<string> Tags { get; set; }
        public IDictionary UserCustomData { get; set; }
        public RaygunIdentifierMessage User { get; set; }
        public string ApplicationVersion { get; set; }
    }

    public class RaygunClient
    {
        public RaygunClient(string apiKey)
        {
            ApiKey = apiKey;
        }

        public string ApiKey { get; }
        public string ApplicationVersion { get; set; }
        public RaygunIdentifierMessage UserInfo { get; set; }
        public List<RaygunReport> Sent { get; } = new List<RaygunReport>();

        public event EventHandler<RaygunCustomGroupingKeyEventArgs> CustomGroupingKey;

        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
            var grouping = new RaygunCustomGroupingKeyEventArgs(exception);
            CustomGroupingKey?.Invoke(this, grouping);
            lock (Sent)
                Sent.Add(new RaygunReport
                {
                    Exception = exception,
                    GroupingKey = grouping.CustomGroupingKey,
                    Tags = tags,
                    UserCustomData = userCustomData,
                    User = UserInfo,
                    ApplicationVersion = ApplicationVersion,
                });
        }
    }
}
