/*
 * Represents the local disk as a file source. The user picks folders through a folder picker, and
 * each picked path becomes a top-level DiskFolder. Each instance gets a new GUID as its SourceId.
 * Authentication, auth refresh and root listing throw NotSupportedException. Group GUID lookups go
 * through the PermissionManager property, which this class never sets, so it must be assigned
 * before GetGroupGuid is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Sync.MigrationEngine.Source;
using MeldaRix.Sync.MigrationEngine.Source.Auth;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;
using Onboard.UI.ThirdPartySources.DiskFileSystem.PermissionMigration;
using Onboard.UI.Services;

namespace Onboard.UI.ThirdPartySources.DiskFileSystem
{
    public class DiskFileSource : IFileSource
    {
        FileExplorerService _localFolderExplorer;

        public PermissionManager PermissionManager { get; set; }

        private string _sourceId = string.Empty;
        public string SourceId
        {
            get { return this._sourceId; }
        }

        private FileSourceType _sourceType;
        public FileSourceType SourceType
        {
            get
            {
                return this._sourceType;
            }
        }

        IAuthInfo IFileSource.AuthInfo
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public DiskFileSource()
        {
            _localFolderExplorer = new FileExplorerService();
            this._sourceType = FileSourceType.DiskSource;
            // A new GUID for each instance, so no two disk sources share an id.
            this._sourceId = Guid.NewGuid().ToString();
        }

        public IEnumerable<ISourceFolder> ShowFolderSelector()
        {
            // When the picker returns null, this returns null rather than an empty list, so
            // callers must handle both null and empty results.
            var pickedPaths = _localFolderExplorer.OpenFolderPicker();
            List<ISourceFolder> folders = new List<ISourceFolder>();
            if (pickedPaths == null)
            {
                return null;
            }
            foreach (string path in pickedPaths)
            {
                // A null parent marks a top-level folder. DiskFolder adds the long-path prefix to
                // each picked path.
                folders.Add(new DiskFolder(path, null));
            }
            return folders;
        }

        public Task<List<ISourceItem>> GetRootFolderItems()
        {
            // Disk folders are obtained through ShowFolderSelector, not through a root listing.
            throw new NotSupportedException();
        }

        public Task Authenticate()
        {
            throw new NotSupportedException();
        }

        public Task RefreshAuth()
        {
            throw new NotSupportedException();
        }

        public string GetGroupGuid(string domainID)
        {
            // Throws NullReferenceException if PermissionManager has not been assigned.
            return PermissionManager.GetGroupGuid(domainID);
        }

        public Task<IEnumerable<IAccountUser>> GetAllAccountUsersAsync(CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<IAccountGroup>> GetAllAccountGroupsAsync(CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<IAccountUser>> GetAllAccountClientsAsync(CancellationToken token)
        {
            throw new NotImplementedException();
        }

        public Task<ISourceFolder> GetSharedFolders(CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }
    }
}
