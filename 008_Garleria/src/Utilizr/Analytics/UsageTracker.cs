using Utilizr.Logging;

namespace Utilizr.Analytics
{
    public enum UsageAction
    {
        AntivirusInstall,
    }

    /// <summary>
    /// Both methods only write to the log under the "usage" category.
    /// </summary>
    public class UsageTracker
    {
        private const string LogCat = "usage";

        public void StopAction(UsageAction action)
        {
            Log.Info(LogCat, "{0} done", action);
        }

        public void SendData(string name, string value, bool immediate)
        {
            Log.Info(LogCat, "{0}: {1}", name, value);
        }
    }
}
