/*
 * Wraps a FileInfo as a source file with a DiskFolder parent. Size and timestamps come from the
 * FileInfo, which caches them when they are first read. DisplayName removes the long-path prefix
 * from the full name. Content is served by opening the file directly, and there is no local cache
 * to delete.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Exceptions;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.Utils;
using MeldaRix.Sync.MigrationEngine.Helpers;

namespace Onboard.UI.ThirdPartySources.DiskFileSystem
{
    public class DiskFile : ISourceFile
    {
        private readonly FileInfo _file;

        private DiskFolder _parent;
        public ISourceFolder Parent => _parent;

        public DiskFile(FileInfo file, DiskFolder parentFolder)
        {
            _file = file;
            _parent = parentFolder;
        }

        public DiskFile(string filePath, DiskFolder parentFolder)
        {
            _file = new FileInfo(filePath);
            _parent = parentFolder;
        }

        public Uri ParentUri { get; set; }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException if the file no longer exists when it is
        /// first read.
        /// </summary>
        public long Size => _file.Length;

        public DateTime? CreationTime => _file.CreationTime;

        public DateTime? LastModifiedTime => _file.LastWriteTime;

        public string Name => _file.Name;
        public string DisplayName => LongFilePathHelper.RemoveLongFilePathPrefix(_file.FullName);
        public string FullName => _file.FullName;
        public FileType FileType => FileType.DiskFile;
        public string Creator { get; set; }

        public Task<Stream> GetContent(CancellationToken cancellationToken)
        {
            // Opens the file synchronously and returns an already completed task. The token is not
            // checked, and the caller must dispose the returned stream.
            return Task.FromResult<Stream>(_file.OpenRead());
        }

        public Task DeleteCachedFile()
        {
            // Disk files are read in place, so there is nothing to delete.
            return Task.CompletedTask;
        }
    }
}
