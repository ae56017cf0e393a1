/*
 * Converts between ordinary Windows paths and their extended-length forms. Local paths use the
 * \\?\ prefix and network shares use \\?\UNC\, which lets Windows file APIs accept paths beyond
 * the legacy length limit.
 */
using System.IO;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    public static class LongFilePathHelper
    {

        public const string LongFilePathPrefix = @"\\?\";
        public const string Unc_LongFilePathPrefix = @"\\?\UNC\";

        public static string RemoveLongFilePathPrefix(string longPath)
        {
            // The UNC prefix must be tested first because it also starts with the plain prefix.
            // For example, \\?\UNC\server\share becomes \\server\share.
            if (longPath.StartsWith(Unc_LongFilePathPrefix))
            {
                return string.Format("\\\\{0}", longPath.Substring(longPath.IndexOf(Unc_LongFilePathPrefix) + Unc_LongFilePathPrefix.Length));
            }
            else if (longPath.StartsWith(LongFilePathPrefix))
            {
                return longPath.Substring(longPath.IndexOf(LongFilePathPrefix) + LongFilePathPrefix.Length);
            }
            return longPath;
        }


        public static string AddLongFilePathPrefix(string shortPath)
        {
            // DirectoryInfo only parses the path here; the path does not need to exist.
            DirectoryInfo dirInfo = new DirectoryInfo(shortPath);
            // No need to add long file path prefix for root folders
            if (dirInfo.Parent == null)
            {
                return shortPath;
            }
            else if (IsLongPathAlready(shortPath))
            {
                return shortPath;
            }
            else if (!FileSystemHelper.IsPathUnc(shortPath))
            {
                // For example, C:\data\x becomes \\?\C:\data\x.
                return LongFilePathPrefix + shortPath;
            }

            // Only a UNC path reaches this line. Its two leading backslashes are replaced, so
            // \\server\share\dir becomes \\?\UNC\server\share\dir.
            return Unc_LongFilePathPrefix + shortPath.Substring(2);

        }

        public static bool IsLongPathAlready(string path)
        {
            if (path.StartsWith(Unc_LongFilePathPrefix))
            {
                return true;
            }
            if (path.StartsWith(LongFilePathPrefix))
            {
                return true;
            }
            return false;
        }
    }
}
