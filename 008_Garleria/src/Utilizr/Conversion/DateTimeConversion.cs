using System;

namespace Utilizr.Conversion
{
    public static class DateTimeConversion
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int ToUnixTimestamp(this DateTime dt)
        {
            return dt.ToUnixTimestamp(DateTimeKind.Utc);
        }

        public static int ToUnixTimestamp(this DateTime dt, DateTimeKind kind)
        {
            // Only Unspecified values take the given kind; Local and Utc values keep their own.
            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, kind);
            // Floor rounds pre-epoch fractions down, e.g. -0.5 s gives -1; the int cannot hold
            // times more than about 68 years from the epoch.
            return (int)Math.Floor((dt.ToUniversalTime() - EPOCH).TotalSeconds);
        }

        public static DateTime ToDateTime(this int timestamp, DateTimeKind kind = DateTimeKind.Utc)
        {
            return ((long)timestamp).ToDateTime(kind);
        }

        public static DateTime ToDateTime(this long timestamp, DateTimeKind kind = DateTimeKind.Utc)
        {
            DateTime utc = EPOCH.AddSeconds(timestamp);
            // Local converts the instant; other kinds only relabel the UTC value.
            if (kind == DateTimeKind.Local)
                return utc.ToLocalTime();
            return DateTime.SpecifyKind(utc, kind);
        }
    }
}
