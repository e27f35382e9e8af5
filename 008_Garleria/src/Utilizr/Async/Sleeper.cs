using System.Threading;

namespace Utilizr.Async
{
    /// <summary>
    /// Blocks the calling thread for a while.
    /// </summary>
    public static class Sleeper
    {
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
