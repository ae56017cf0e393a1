/*
 * Small file-system queries: detecting a UNC path, listing a folder's files, and picking files by
 * timestamp. The selection methods wrap each path in a FileInfo, sort newest first and return full
 * paths, so the timestamps are read from disk while sorting.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    public static class FileSystemHelper
    {
        public static bool IsPathUnc(string path)
        {
            // new Uri throws for a relative or unparsable string, so callers must pass an absolute
            // path.
            Uri uri = new Uri(path);
            return uri.IsUnc;
        }

        public static string[] GetFilesInFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                // A missing folder gives null rather than an empty array, so callers must handle
                // the two cases differently.
                return null;
            }

            return Directory.GetFiles(folder);
        }

        public static string GetFileWithLatestCreation(List<string> allFiles)
        {
            List<FileInfo> fileInfos = new List<FileInfo>();
            foreach (string file in allFiles)
            {
                fileInfos.Add(new FileInfo(file));
            }

            // An empty input list gives an empty array and so a null result. Because
            // OrderByDescending is stable, files with equal creation times keep their input order.
            FileInfo[] orderedFileInfos = fileInfos.OrderByDescending(p => p.CreationTime).ToArray();
            if (orderedFileInfos.Length == 0)
            {
                return null;
            }

            return Path.Combine(orderedFileInfos[0].Directory.FullName, orderedFileInfos[0].Name);
        }

        public static List<string> GetLatestModifiedFiles(List<string> allFiles, int numberOfLatestFiless)
        {
            List<FileInfo> fileInfos = new List<FileInfo>();
            foreach (string file in allFiles)
            {
                fileInfos.Add(new FileInfo(file));
            }

            // A count larger than the list returns every file, and zero or less returns none. For
            // example, 5 files and a count of 3 give the three most recently written files.
            return fileInfos.OrderByDescending(p => p.LastWriteTime).ToArray().Take(numberOfLatestFiless).Select(fileInfo => fileInfo.FullName).ToList();
        }

        public static List<string> GetLatestModifiedFilesStartingWith(List<string> allFiles, string startsWith, int numberOfLatestFiless)
        {
            List<FileInfo> fileInfos = new List<FileInfo>();
            foreach (string file in allFiles)
            {
                FileInfo fileInfo = new FileInfo(file);
                // This prefix test uses the one-argument StartsWith, which is case-sensitive and
                // culture-sensitive.
                if (fileInfo.Name.StartsWith(startsWith))
                {
                    fileInfos.Add(fileInfo);
                }
            }

            return fileInfos.OrderByDescending(p => p.LastWriteTime).ToArray().Take(numberOfLatestFiless).Select(fileInfo => fileInfo.FullName).ToList();
        }
    }
}
