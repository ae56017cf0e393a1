/*
 * Formats a byte count with a power-of-1024 unit: 1536 gives a log base 1024 of about 1.06, so
 * index 1 and "1.50 KB". An index outside the suffix table falls back to plain bytes.
 */
using System;

namespace MeldaRix.Sync.MigrationEngine.Extensions
{
    public static class FileSizeExtension
    {
        private static readonly string[] FileSizeSuffixes = new [] {"bytes", "KB", "MB", "GB", "TB"};

        public static string ToFileSizeString(this long size)
        {
            var suffixIndex = (int) Math.Log(size, 1024);
            if (suffixIndex >= 0 && suffixIndex < FileSizeSuffixes.Length)
                return $"{(size / Math.Pow(1024, suffixIndex)).ToString("F")} {FileSizeSuffixes[suffixIndex]}";

            return $"{size} {FileSizeSuffixes[0]}";
        }
    }
}
