using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Cache;
using Onboard.Utils;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Onboard.UI.Helpers.Cleanup
{
    public static class CleanupHelper
    {
        /// <summary>
        /// Removes what earlier runs left behind: cached file copies that a stopped transfer did not delete (older
        /// than a day, so a running transfer keeps its own) and app logs older than 30 days. A file in use is skipped.
        /// </summary>
        public static Task StartCleanupAsync()
        {
            return Task.Run(() =>
            {
                DeleteFilesOlderThan(TieredFileCache.CacheDirectoryPath, "*", TimeSpan.FromDays(1));
                DeleteFilesOlderThan(GlobalInfo.AppLogsFolder, Logger.AppNameShort + " *.log", TimeSpan.FromDays(30));
            });
        }

        private static void DeleteFilesOlderThan(string folder, string pattern, TimeSpan age)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (FileInfo file in new DirectoryInfo(folder).EnumerateFiles(pattern))
            {
                if (file.LastWriteTime < DateTime.Now - age)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (IOException ex)
                    {
                        Logger.WriteAppLog("[CleanupHelper] could not delete {0}: {1}", file.FullName, ex.Message);
                    }
                }
            }
        }
    }
}
