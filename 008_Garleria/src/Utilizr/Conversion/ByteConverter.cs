using System;

namespace Utilizr.Conversion
{
    public static class ByteConverter
    {
        private static readonly string[] UNITS = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        public static string ToBytesString(long bytes, int decimals, bool decimalUnits = false)
        {
            double step = decimalUnits ? 1000 : 1024;
            double value = Math.Abs((double)bytes);
            int unit = 0;
            // Stops at EB, the largest unit. For example, 1536 bytes with 1 decimal gives 1.5 KB.
            while (value >= step && unit < UNITS.Length - 1)
            {
                value /= step;
                unit++;
            }
            if (bytes < 0)
                value = -value;
            // Plain byte counts never show decimals.
            return value.ToString(unit == 0 ? "F0" : "F" + decimals) + " " + UNITS[unit];
        }
    }
}
