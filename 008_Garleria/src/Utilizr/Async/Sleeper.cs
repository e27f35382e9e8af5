using System.Threading;

namespace Utilizr.Async
{
    public static class Sleeper
    {
        /// <summary>
        /// Blocks the calling thread; zero gives up the rest of the time slice.
        /// </summary>
        public static void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
