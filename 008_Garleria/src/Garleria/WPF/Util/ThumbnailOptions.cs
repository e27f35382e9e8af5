using System;
using System.Drawing.Imaging;

namespace Garleria.WPF.Util
{
    [Flags]
    public enum ThumbnailOptions
    {
        None = 0,
        /// <summary>
        /// Flag values are powers of two so they can be combined.
        /// </summary>
        BiggerSizeOk = 1,
        InMemoryOnly = 2, // no cache lookup or save - just generate and return
        IconOnly = 4,
        ThumbnailOnly = 8,
        /// <summary>
        /// Looks up the cache only and never saves a result.
        /// </summary>
        InCacheOnly = 16 // lookup only - no save
    }
}
