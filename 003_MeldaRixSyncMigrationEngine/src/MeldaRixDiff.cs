/*
 * Compares one source folder with its MeldaRix folder and lists what differs: source files to
 * upload, source folders missing in MeldaRix, and source folders already matched to a MeldaRix
 * folder. Diff fetches both sides concurrently and pairs their children by name keys. Paired files
 * then go through the config's date filters and a size check. Static helpers compute a lowercase
 * MD5 hex string for a source file, going through the file cache when one is set, and compare it
 * with a MeldaRix file's hash. That cache is a static field, so the most recently constructed
 * MeldaRixDiff decides which cache every hash call uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Entities;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine.Cache;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Helpers;
using MeldaRix.Sync.MigrationEngine.Source;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// One difference that MeldaRixDiff finds between a source folder and its MeldaRix folder.
    /// </summary>
    public interface IFileFolderDifference
    {
    }
    /// <summary>
    /// A source file with no counterpart in MeldaRix, to be created under MeldaRixParent.
    /// </summary>
    public class NewFileDifference : IFileFolderDifference
    {
        public ISourceFile SourceFile { get; set; }
        public ISourceFolder SourceParent { get; set; }
        public Folder MeldaRixParent { get; set; }
    }
    /// <summary>
    /// A source folder missing in MeldaRix, to be created under MeldaRixParent.
    /// </summary>
    public class NewFolderDifference : IFileFolderDifference
    {
        public ISourceFolder SourceFolder { get; set; }
        public Folder MeldaRixParent { get; set; }
    }
    /// <summary>
    /// A source folder that is already matched to the MeldaRix folder in MeldaRixFolder.
    /// </summary>
    public class ExistingFolderDifference : IFileFolderDifference
    {
        public ISourceFolder SourceFolder { get; set; }
        public ISourceFolder SourceParent { get; set; }
        public Folder MeldaRixFolder { get; set; }
    }

    public class MeldaRixDiff
    {
        private IMeldaRixClient _meldaRixClient;
        /// <summary>
        /// Set to a TieredFileCache by the static constructor, then replaced by each instance's
        /// constructor, including with null. GetFileHash reads it.
        /// </summary>
        public static IFileCache _fileCache;
        /// <summary>
        /// This instance's token; the static hash methods check the token passed to them.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// The all-shared alias, resolved once per instance. Files directly inside it are never
        /// diffed.
        /// </summary>
        private Uri _allSharedFolderUri;
        
        static MeldaRixDiff()
        {
            _fileCache = new TieredFileCache(false);
        }
        
        public MeldaRixDiff(IMeldaRixClient meldaRixClient, IFileCache fileCache, CancellationToken cancellationToken, MeldaRixDiffConfig diffConfig)
        {
            _meldaRixClient = meldaRixClient;
            _fileCache = fileCache;
            _cancellationToken = cancellationToken;
            _diffConfig = diffConfig;
            _allSharedFolderUri = _meldaRixClient.Items.GetAlias("allshared");
        }
        
        private MeldaRixDiffConfig _diffConfig;

        /// <summary>
        /// A MeldaRix folder with a null url is treated as having no children. In that case every
        /// source folder comes back as a NewFolderDifference, and every file that passes the
        /// filters comes back as a NewFileDifference. File differences come first in the result,
        /// followed by folder differences.
        /// </summary>
        public async Task<IFileFolderDifference[]> Diff(ISourceFolder folder, Folder sfFolder)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            // The source listings start before anything is awaited, so they run alongside the
            // MeldaRix request.
            var getSourceChildFiles = folder.GetChildFilesAsync(_cancellationToken);
            var getSourceChildFolders = folder.GetChildFoldersAsync(_cancellationToken);

            if (sfFolder.url != null)
            {
                // Requests only the fields that the comparison and the filters read.
                var getSfChildren = _meldaRixClient.Items.GetChildren(sfFolder.url)
                .Select(new[] { "url", "FileName", "FileSizeBytes", "ClientModifiedDate", "CreationDate" })
                .ExecuteAsync(_cancellationToken);

                await Task.WhenAll(getSfChildren, getSourceChildFiles, getSourceChildFolders).ConfigureAwait(false);
                
                var sfChildren = getSfChildren.Result.Feed;
                var sourceFiles = getSourceChildFiles.Result;
                var sourceFolders = getSourceChildFolders.Result;

                // Inside the all-shared folder, only subfolders are compared.
                var fileDiff = sfFolder.url == _allSharedFolderUri ? new IFileFolderDifference[0] :
                DiffFileList(sourceFiles, sfChildren.WhereType<File>(), folder, sfFolder);

                var folderDiff = DiffFolderList(sourceFolders, sfChildren.WhereType<Folder>(), sfFolder, folder);

                // ToArray runs the lazy file and folder queries at this point, including the
                // filters and their log lines.
                return fileDiff.Concat(folderDiff).ToArray();

            }
            else
            {
                await Task.WhenAll(getSourceChildFiles, getSourceChildFolders).ConfigureAwait(false);

                var sfChildren = new List<Item>();
                var sourceFiles = getSourceChildFiles.Result;
                var sourceFolders = getSourceChildFolders.Result;

                var fileDiff = sfFolder.url == _allSharedFolderUri ? new IFileFolderDifference[0] :
                DiffFileList(sourceFiles, sfChildren.WhereType<File>(), folder, sfFolder);
                var folderDiff = DiffFolderList(sourceFolders, sfChildren.WhereType<Folder>(), sfFolder, folder);

                return fileDiff.Concat(folderDiff).ToArray();
            }
        }

        /// <summary>
        /// Pairs each source file with a MeldaRix file of the same key, if there is one, and keeps
        /// the pairs ShouldUploadFile accepts. Keys compare case-sensitively. A source file named
        /// ".profile" pairs with a MeldaRix file named "profile". The cancellation check runs at
        /// call time; the rest runs when the result is enumerated.
        /// </summary>
        private IEnumerable<IFileFolderDifference> DiffFileList
            (IEnumerable<ISourceFile> files, IEnumerable<File> sfFiles, ISourceFolder parent, Folder meldaRixParent)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            return files.GroupJoin(sfFiles, SourceFileKey, SfFileKey, (f, sff) => new { File = f, SfFile = sff.FirstOrDefault(s => s != null) })
                .Where(j => ShouldUploadFile(j.File, j.SfFile))
                .Select(j => new NewFileDifference { SourceFile = j.File, SourceParent = parent, MeldaRixParent = meldaRixParent });
        }

        /// <summary>
        /// Checks in this order: a newer copy on MeldaRix, the lower date bound, the upper date
        /// bound, then presence and size. Example: with no filters on, a 100-byte source file
        /// paired with a 100-byte MeldaRix file is skipped even if the content differs, while 100
        /// against 120 bytes is uploaded.
        /// </summary>
        private bool ShouldUploadFile(ISourceFile sourceFile, File sfFile)
        {
            if (_diffConfig.IgnoreFilesModifiedOnSF && sfFile != null)
            {
                // Falls back to CreationDate when the MeldaRix file has no client modified date.
                var sfFileModifiedDate = sfFile.ClientModifiedDate ?? sfFile.CreationDate;

                if(sourceFile.LastModifiedTime < sfFileModifiedDate)
                {
                    Logger.WriteInfoLog($"Ignoring file {sourceFile.DisplayName} created by {sourceFile.Creator} as it is more recently modified on SF");
                    return false;
                }
            }

            if (_diffConfig.UseLowerModifiedDate && !FileFilters.FilterBasedOnOldestModifiedTime(sourceFile, _diffConfig.LowerModifiedDate))
            {
                Logger.WriteInfoLog($"Ignoring file {sourceFile.DisplayName} created by {sourceFile.Creator} as it has modified time earlier than specified lower modified date filter");
                return false;
            }
            if (_diffConfig.UseUpperModifiedDate && !FileFilters.FilterBasedOnLatestModifiedTime(sourceFile, _diffConfig.UpperModifiedDate))
            {
                Logger.WriteInfoLog($"Ignoring file {sourceFile.DisplayName} created by {sourceFile.Creator} asit has modified time later than specified upper modified date filter");
                return false;
            }
            return sfFile == null || sfFile.FileSizeBytes != sourceFile.Size;
        }

        /// <summary>
        /// Every source folder produces exactly one difference. When several MeldaRix folders share
        /// a key, the first one is taken. A NewFolderDifference carries no source parent.
        /// </summary>
        private IEnumerable<IFileFolderDifference> DiffFolderList
            (IEnumerable<ISourceFolder> folders, IEnumerable<Folder> sfFolders, Folder sfParent, ISourceFolder parent)
        {
            return folders.GroupJoin(sfFolders, SourceFolderKey, SfFolderKey, (f, sff) => new { Folder = f, SfFolder = sff.FirstOrDefault() })
                .Select(j =>
                {
                    if (j.SfFolder != null)
                    {
                        return (IFileFolderDifference)new ExistingFolderDifference
                        {
                            SourceFolder = j.Folder,
                            MeldaRixFolder = j.SfFolder,
                            SourceParent = parent
                        };
                    }
                    else
                    {
                        return (IFileFolderDifference)new NewFolderDifference()
                        {
                            SourceFolder = j.Folder,
                            MeldaRixParent = sfParent
                        };
                    }
                });
        }

        private string SourceFileKey(ISourceFile file)
        {
            // Removes only one leading dot, so "..x" gives the key ".x".
            return (!file.Name.StartsWith(".")) ? file.Name : file.Name.Substring(1,file.Name.Length-1);
        }

        private string SfFileKey(File sfFile)
        {
            return sfFile.FileName;
        }

        private string SourceFolderKey(ISourceFolder folder)
        {
            // Folder names go through the helper before matching, whereas file names only lose a
            // leading dot.
            return SfItemNameConversionHelper.ConvertToSfItemName(folder.Name);
        }

        private string SfFolderKey(Folder sfFolder)
        {
            return sfFolder.FileName;
        }

        public static async Task<bool> CompareHash(ISourceFile file, File sfFile, UploadMethod method, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return await CompareHash(await GetFileHash(file, cancellationToken).ConfigureAwait(false), sfFile, method, cancellationToken);
        }

        /// <summary>
        /// The hash comparison ignores case. A mismatch after an Html5 or Standard upload is logged
        /// as expected and still returns true; for any other method the mismatch is logged and the
        /// result is false.
        /// </summary>
        public static async Task<bool> CompareHash(string sourceFileHash, File sfFile, UploadMethod method, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var result = string.Compare(sourceFileHash, sfFile.Hash, StringComparison.CurrentCultureIgnoreCase) == 0;
            if (!result)
            {
                if (method == UploadMethod.Html5 || method == UploadMethod.Standard)
                {
                    await Logger.WriteInfoLog(string.Format("{0} hash mismatch occured - this is expected - {1} hash {2} does not match sfFile {3} hash {4}",
                        method, sfFile.Name, sourceFileHash, sfFile.Name, sfFile.Hash));
                    return true;
                }
                await Logger.WriteInfoLog(string.Format("MD5 FAILED - {0} hash {1} does not match sfFile {2} hash {3}",
                    sfFile.Name, sourceFileHash, sfFile.Name, sfFile.Hash));
            }
            return result;
        }
        /// <summary>
        /// Hashes the cached copy when the static cache is set, and otherwise reads the file
        /// directly. The output is lowercase hex with the dashes removed, so bytes 0A FF become
        /// "0aff"; an MD5 hash gives 32 characters.
        /// </summary>
        public static async Task<string> GetFileHash(ISourceFile file, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    if (_fileCache != null)
                    {
                        using (var cache = await _fileCache.Cache(file, cancellationToken).ConfigureAwait(true))
                        {
                            using (var stream = await cache.GetContent(cancellationToken))
                            {
                                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                            }
                        }
                    }

                    using (var stream = await file.GetContent(cancellationToken))
                    {
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
                    }
                }
            }
            finally
            {
                // A CachedFile passed in is disposed once hashing ends or fails, so the caller
                // must not use it after this call.
                if (file is CachedFile)
                    ((CachedFile) file).Dispose();

            }
        }

        /// <summary>
        /// Hashes the stream from its current position to its end. The stream is not disposed here;
        /// the caller keeps ownership of it.
        /// </summary>
        public static string GetFileHash(System.IO.Stream fileStream, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {

                return BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", string.Empty).ToLower();
                
            }
        }

    }
}
