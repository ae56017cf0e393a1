using MeldaRix.Sync.MigrationEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Onboard.UI.Helpers
{
    public static class CompressionHelper
    {
        /// <summary>
        /// Zips multiple files
        /// </summary>
        /// <param name="files">Array of files to be zipped</param>
        /// <param name="zipFilePath">Path of the resultant zip file</param>
        /// <returns>True if ziping succeeds else false</returns>
        public static bool ZipFiles(string[] files, string zipFilePath)
        {
            // Null or empty input throws; only failures while zipping return false.
            if (files == null || files.Length == 0)
            {
                throw new ArgumentException("Invalid list of files passed");
            }

            // This delete is needed because ZipArchiveMode.Create refuses an existing file.
            if(File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }

            try
            {
                using (ZipArchive zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
                {
                    foreach (string file in files)
                    {
                        // Entries use only the file name, so same-named files from different
                        // folders become entries with the same name.
                        zip.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
                    };
                }
            }
            catch(Exception e)
            {
                // A failure midway can leave a partial zip at zipFilePath.
                Logger.WriteAppLog("[ZipFiles] Some error occurred in ziping files. {0}", e);

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Zips multiple files
        /// </summary>
        /// <param name="files">Array of files to be zipped</param>
        /// <param name="zipFilePath">Path of the resultant zip file</param>
        /// <returns>True if ziping succeeds else false</returns>
        public static async Task<bool> ZipFilesAsync(string[] files, string zipFilePath)
        {
            // Runs the synchronous zip on the thread pool, and the ArgumentException for empty
            // input surfaces when awaited.
            return await Task.Run<bool>(()=> { return ZipFiles(files, zipFilePath); });
        }

        /// <summary>
        /// Zips multiple files
        /// </summary>
        /// <param name="filesList">List of files to be zipped</param>
        /// <param name="zipFilePath">Path of the resultant zip file</param>
        /// <returns>True if ziping succeeds else false</returns>
        public static bool ZipFiles(List<string> filesList, string zipFilePath)
        {
            // A null list throws NullReferenceException from ToArray.
            return ZipFiles(filesList.ToArray(), zipFilePath);
        }

        /// <summary>
        /// Zips multiple files
        /// </summary>
        /// <param name="filesList">List of files to be zipped</param>
        /// <param name="zipFilePath">Path of the resultant zip file</param>
        /// <returns>True if ziping succeeds else false</returns>
        public static Task<bool> ZipFilesAsync(List<string> filesList, string zipFilePath)
        {
            // A null list is treated as nothing to zip, so it reports success without creating a
            // file.
            if(filesList == null)
            {
                return Task.Run<bool>(() => { return true; });
            }

            return ZipFilesAsync(filesList.ToArray(), zipFilePath);
        }
    }
}
