/*
 * Two predicates that compare a source file's last modified time against a lower or an upper
 * bound. Both bounds are inclusive, so a time exactly at the bound passes.
 */
using MeldaRix.Sync.MigrationEngine.Source;
using System;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    public static class FileFilters
    {
        public static bool FilterBasedOnOldestModifiedTime(ISourceFile sourceFile, DateTime oldestModifiedTime)
        {
            return sourceFile.LastModifiedTime >= oldestModifiedTime;
        }

        public static bool FilterBasedOnLatestModifiedTime(ISourceFile sourceFile, DateTime latestModifiedTime)
        {
            return sourceFile.LastModifiedTime <= latestModifiedTime;
        }
    }
}
