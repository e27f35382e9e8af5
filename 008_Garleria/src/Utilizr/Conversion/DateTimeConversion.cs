using System;

namespace Utilizr.Conversion
{
    /// <summary>
    /// Unix timestamps: whole seconds since 1970-01-01 00:00 UTC.
    /// </summary>
    public static class DateTimeConversion
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int ToUnixTimestamp(this DateTime dt)
        {
            return dt.ToUnixTimestamp(DateTimeKind.Utc);
        }

        /// <summary>
        /// kind says how to read a time whose own Kind is Unspecified; a Utc or Local time is
        /// converted to UTC as it is.
        /// </summary>
        public static int ToUnixTimestamp(this DateTime dt, DateTimeKind kind)
        {
            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, kind);
            return (int)Math.Floor((dt.ToUniversalTime() - EPOCH).TotalSeconds);
        }

        public static DateTime ToDateTime(this int timestamp, DateTimeKind kind = DateTimeKind.Utc)
        {
            return ((long)timestamp).ToDateTime(kind);
        }

        /// <summary>
        /// The moment of the timestamp, as UTC or as local time; Unspecified gives the UTC clock
        /// time without a kind.
        /// </summary>
        public static DateTime ToDateTime(this long timestamp, DateTimeKind kind = DateTimeKind.Utc)
        {
            DateTime utc = EPOCH.AddSeconds(timestamp);
            if (kind == DateTimeKind.Local)
                return utc.ToLocalTime();
            return DateTime.SpecifyKind(utc, kind);
        }
    }
}
