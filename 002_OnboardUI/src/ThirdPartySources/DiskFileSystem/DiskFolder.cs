/*
 * Wraps a directory as a source folder that a caller can walk one level at a time. Child files and
 * folders are returned as deferred sequences of DiskFile and DiskFolder objects whose parent is
 * this folder, so the tree is built only as the caller enumerates it. Owner, user and group
 * permission queries go to PermissionManager with this folder's full path. Paths given as strings
 * get the long-path prefix, and DisplayName removes it for display.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Exceptions;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.ThirdPartySources.DiskFileSystem.PermissionMigration;
using Onboard.Utils;
using MeldaRix.Sync.MigrationEngine.Helpers;


namespace Onboard.UI.ThirdPartySources.DiskFileSystem
{
    [Serializable]
    public class DiskFolder : ISourceFolder
    {
        DiskFolder _parentFolder;
        DirectoryInfo _directoryInfo;
        public FolderType FolderType => FolderType.DiskFolder;
        public string Name => _directoryInfo.Name;
        public string DisplayName => LongFilePathHelper.RemoveLongFilePathPrefix(_directoryInfo.FullName);
        public string FullName => _directoryInfo.FullName;
        public string Creator { get; set; }

        public ISourceFolder Parent => _parentFolder;

        public DiskFolder(string directoryPath, DiskFolder parentFolder)
        {
            // Children are created through the DirectoryInfo constructor from this directory's
            // enumeration, so their FullName carries the same prefix.
            _directoryInfo = new DirectoryInfo(LongFilePathHelper.AddLongFilePathPrefix(directoryPath));
            _parentFolder = parentFolder;
        }

        public DiskFolder(DirectoryInfo directoryInfo, DiskFolder parentFolder)
        {
            _directoryInfo = directoryInfo;
            _parentFolder = parentFolder;
        }

        public Task<IEnumerable<ISourceFile>> GetChildFilesAsync(CancellationToken cancellationToken)
        {
            // EnumerateFiles is lazy, so the directory is read when the caller enumerates the
            // result, not when the task completes. I/O errors surface at that point, and the token
            // is not checked.
            return Task.FromResult<IEnumerable<ISourceFile>>(_directoryInfo.EnumerateFiles().Select((file) => { return new DiskFile(file, this); }));
        }

        public Task<IEnumerable<ISourceFolder>> GetChildFoldersAsync(CancellationToken cancellationToken)
        {
            // Enumerating the sequence again creates new DiskFolder objects each time.
            return Task.FromResult<IEnumerable<ISourceFolder>>(_directoryInfo.EnumerateDirectories().Select((dir) => { return new DiskFolder(dir, this); }));
        }

        public async Task<UserPermissionInfo> GetOwnerPermissionInfoAsync(CancellationToken cancellationToken)
        {
            return await PermissionManager.GetOwnerInfoAsync(this.FullName, cancellationToken);
        }

        public Task<IEnumerable<UserPermissionInfo>> GetOtherUsersPermissionInfoAsync(CancellationToken cancellationToken)
        {
            // Runs synchronously on the calling thread and wraps the result in a completed task.
            return Task.FromResult(PermissionManager.GetOtherUsersInfo(this.FullName));
        }

        public Task<IEnumerable<GroupPermissionInfo>> GetGroupsPermissionInfoAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(PermissionManager.GetGroupsPermissionInfo(this.FullName));
        }

        public override string ToString()
        {
            // Returns the path without the long-path prefix.
            return this.DisplayName;
        }
    }
}
