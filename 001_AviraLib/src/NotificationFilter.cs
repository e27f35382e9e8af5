using System;
using System.IO;
using System.Linq;

namespace AviraLib
{
    public class NotificationFilter
    {
        private readonly string[] _paths;
        private readonly string[] _extensions;

        /// <summary>
        /// Null lists mean no restriction. Extensions are stored without a leading dot.
        /// </summary>
        public NotificationFilter(string[] paths, string[] extensions)
        {
            _paths = paths ?? new string[0];
            _extensions = (extensions ?? new string[0]).Select(e => e.TrimStart('.')).ToArray();
        }

        /// <summary>
        /// An empty list matches everything, and both the path condition and the extension
        /// condition must hold.
        /// </summary>
        internal bool Matches(string file)
        {
            string extension = Path.GetExtension(file).TrimStart('.');
            return (_paths.Length == 0 || _paths.Any(p => Filter.IsUnder(file, p)))
                && (_extensions.Length == 0 || _extensions.Any(e => e.Equals(extension, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
