using System;

namespace Utilizr.Conversion
{
    /// <summary>
    /// Turns a byte count into a short size text such as "1.50 MB".
    /// </summary>
    public static class ByteConverter
    {
        private static readonly string[] UNITS = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        /// <summary>
        /// Sizes count in powers of 1024 and keep the usual KB/MB/GB names, so 1073741824 gives
        /// "1 GB" with no decimals; decimalUnits counts in powers of 1000 instead. Whole bytes are
        /// shown without decimals.
        /// </summary>
        public static string ToBytesString(long bytes, int decimals, bool decimalUnits = false)
        {
            double step = decimalUnits ? 1000 : 1024;
            double value = Math.Abs((double)bytes);
            int unit = 0;
            while (value >= step && unit < UNITS.Length - 1)
            {
                value /= step;
                unit++;
            }
            if (bytes < 0)
                value = -value;
            return value.ToString(unit == 0 ? "F0" : "F" + decimals) + " " + UNITS[unit];
        }
    }
}
