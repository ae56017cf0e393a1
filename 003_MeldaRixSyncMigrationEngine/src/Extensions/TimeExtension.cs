/*
 * Formats durations and timestamps as text. Durations show days only when at least one full day
 * exists. File-name timestamps leave the month and day unpadded but pad hour, minute and second to
 * two digits.
 */
using System;

namespace MeldaRix.Sync.MigrationEngine.Extensions
{
    public static class TimeExtension
    {
        public static string ToTimeSpanString(this TimeSpan ts)
        {
            return ts.Days > 0
                ? $"{ts.Days}d {ts.Hours}h {ts.Minutes}m {ts.Seconds}s"
                : $"{ts.Hours}h {ts.Minutes}m {ts.Seconds}s";
        }

        public static string ToFileNameDateTimeString(this DateTimeOffset dt)
        {
            return $@"{dt.Year}-{dt.Month}-{dt.Day} " + dt.Hour.ToString("00") + dt.Minute.ToString("00") + dt.Second.ToString("00");
        }
    }
}
