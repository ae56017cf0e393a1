/*
 * Gives the migration engine test sources: a folder tree read from disk, an in-memory account
 * source, and helpers that sign a client in and make scratch folders. TempSourceFolder reads its
 * directory each time children are asked for and builds new wrappers. Each child folder takes its
 * parent's folder type and the same Owner, Users and Groups objects. Each file's type follows the
 * folder type of its parent. TestFileSource and the account types hand back the lists and arrays
 * they hold, so tests fill them before running a migration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using MeldaRix.Sync.MigrationEngine.Source.Auth;
using Xunit;

// The program's state (logger, transfer details, registry, the stand-in's accounts) is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Onboard.Tests
{
    /// <summary>
    /// A source folder over a folder on disk, as the engine's callers hand it one. Its subfolders inherit its type and
    /// permission info.
    /// </summary>
    internal class TempSourceFolder : ISourceFolder
    {
        /// <summary>
        /// The path is not checked when the object is built; the directory is first read in
        /// GetChildFoldersAsync or GetChildFilesAsync.
        /// </summary>
        private readonly DirectoryInfo _directory;

        public TempSourceFolder(string path, ISourceFolder parent = null)
        {
            _directory = new DirectoryInfo(path);
            Parent = parent;
        }

        public string Name => _directory.Name;
        public string DisplayName => _directory.FullName;
        public string FullName => _directory.FullName;
        public string Creator => "tester";
        public ISourceFolder Parent { get; }
        /// <summary>
        /// This value decides the FileType of every file listed under this folder, and it is copied
        /// to each subfolder.
        /// </summary>
        public FolderType FolderType { get; set; } = FolderType.DiskFolder;

        public UserPermissionInfo Owner { get; set; }
        /// <summary>
        /// Subfolders share these list instances, so a user added here later also shows up in every
        /// descendant created from this folder.
        /// </summary>
        public List<UserPermissionInfo> Users { get; set; } = new List<UserPermissionInfo>();
        public List<GroupPermissionInfo> Groups { get; set; } = new List<GroupPermissionInfo>();

        public Task<IEnumerable<ISourceFolder>> GetChildFoldersAsync(CancellationToken cancellationToken)
        {
            // ToList reads the disk before the task is made, so a missing directory throws from
            // this call itself rather than from the returned task. FolderType is copied as it is
            // now, while Owner, Users and Groups are passed by reference.
            return Task.FromResult<IEnumerable<ISourceFolder>>(_directory.GetDirectories().Select(d => new TempSourceFolder(d.FullName, this) { FolderType = FolderType, Owner = Owner, Users = Users, Groups = Groups }).ToList());
        }

        public Task<IEnumerable<ISourceFile>> GetChildFilesAsync(CancellationToken cancellationToken)
        {
            // Each call makes new file wrappers whose parent is this folder.
            return Task.FromResult<IEnumerable<ISourceFile>>(_directory.GetFiles().Select(f => new TempSourceFile(f.FullName, this)).ToList());
        }

        /// <summary>
        /// Returns null until a test sets Owner.
        /// </summary>
        public Task<UserPermissionInfo> GetOwnerPermissionInfoAsync(CancellationToken cancellationToken) => Task.FromResult(Owner);
        public Task<IEnumerable<UserPermissionInfo>> GetOtherUsersPermissionInfoAsync(CancellationToken cancellationToken) => Task.FromResult<IEnumerable<UserPermissionInfo>>(Users);
        public Task<IEnumerable<GroupPermissionInfo>> GetGroupsPermissionInfoAsync(CancellationToken cancellationToken) => Task.FromResult<IEnumerable<GroupPermissionInfo>>(Groups);
    }

    internal class TempSourceFile : ISourceFile
    {
        private readonly FileInfo _file;

        public TempSourceFile(string path, ISourceFolder parent)
        {
            _file = new FileInfo(path);
            Parent = parent;
        }

        public string Name => _file.Name;
        public string DisplayName => _file.FullName;
        public string FullName => _file.FullName;
        public string Creator => "tester";
        public ISourceFolder Parent { get; }
        /// <summary>
        /// This is worked out on every read from the parent's current FolderType. Any type other
        /// than DiskFolder, for example a MeldaRix folder, gives MeldaRixFile.
        /// </summary>
        public FileType FileType => Parent.FolderType == FolderType.DiskFolder ? FileType.DiskFile : FileType.MeldaRixFile;
        public long Size => _file.Length;
        /// <summary>
        /// Both timestamps come from the disk in UTC.
        /// </summary>
        public DateTime? CreationTime => _file.CreationTimeUtc;
        public DateTime? LastModifiedTime => _file.LastWriteTimeUtc;
        /// <summary>
        /// Each call opens a new read stream, and the caller must dispose it.
        /// </summary>
        public Task<Stream> GetContent(CancellationToken cancellationToken) => Task.FromResult<Stream>(_file.OpenRead());
        /// <summary>
        /// Content is read straight from disk, so there is no cached copy to delete.
        /// </summary>
        public Task DeleteCachedFile() => Task.FromResult(0);
    }

    /// <summary>
    /// A cloud source's accounts, as the callers of the account and cloud migrations hand them in.
    /// </summary>
    internal class TestFileSource : IFileSource
    {
        /// <summary>
        /// The migrations see these three lists exactly as the test filled them.
        /// </summary>
        public List<IAccountUser> Users { get; } = new List<IAccountUser>();
        public List<IAccountUser> Clients { get; } = new List<IAccountUser>();
        public List<IAccountGroup> Groups { get; } = new List<IAccountGroup>();
        public IAuthInfo AuthInfo { get; set; }
        public string SourceId => "test-source";
        public FileSourceType SourceType => FileSourceType.MeldaRix;
        public Task RefreshAuth() => Task.FromResult(0);
        public Task<IEnumerable<IAccountUser>> GetAllAccountUsersAsync(CancellationToken token) => Task.FromResult<IEnumerable<IAccountUser>>(Users);
        public Task<IEnumerable<IAccountGroup>> GetAllAccountGroupsAsync(CancellationToken token) => Task.FromResult<IEnumerable<IAccountGroup>>(Groups);
        public Task<IEnumerable<IAccountUser>> GetAllAccountClientsAsync(CancellationToken token) => Task.FromResult<IEnumerable<IAccountUser>>(Clients);
        /// <summary>
        /// Calling this throws NotImplementedException.
        /// </summary>
        public Task<ISourceFolder> GetSharedFolders(CancellationToken cancellationToken) => throw new NotImplementedException();
    }

    internal class TestAccountUser : IAccountUser
    {
        private readonly ISourceFolder _homeFolder;

        public TestAccountUser(string emailId, ISourceFolder homeFolder = null)
        {
            EmailId = emailId;
            _homeFolder = homeFolder;
        }

        public string EmailId { get; set; }
        public string FirstName => EmailId.Split('@')[0];
        public string LastName => "Tester";
        public string Company => "Tests";
        public bool IsAdmin { get; set; }
        public AccountUserType AccountUserType { get; set; } = AccountUserType.MeldaRixUser;
        /// <summary>
        /// The task holds null when no home folder was given.
        /// </summary>
        public Task<ISourceFolder> GetHomeFolderAsync(CancellationToken token) => Task.FromResult(_homeFolder);
    }

    internal class TestAccountGroup : IAccountGroup
    {
        private readonly IAccountUser[] _members;

        public TestAccountGroup(string name, params IAccountUser[] members)
        {
            Name = name;
            // The params array is kept as given, so a group made with no members returns an empty
            // sequence.
            _members = members;
        }

        public string Name { get; set; }
        public AccountGroupType AccountGroupType { get; set; } = AccountGroupType.MeldaRixGroup;
        public Task<IEnumerable<IAccountUser>> GetMembersAsync(CancellationToken token) => Task.FromResult<IEnumerable<IAccountUser>>(_members);
    }

    internal static class TestCloud
    {
        /// <summary>
        /// A client signed in to a new account of the stand-in, the way UploadService signs in.
        /// </summary>
        public static async Task<ThrottledMeldaRixClient> SignInAsync(PauseToken pauseToken = default(PauseToken), Uri baseUri = null)
        {
            // "t" plus the first 12 hex digits of a GUID gives a 13-character subdomain, so each
            // call uses a separate account.
            string subdomain = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var client = new ThrottledMeldaRixClient(baseUri?.ToString() ?? $"https://{subdomain}.example.test/sf/v3", pauseToken, false);
            // The authorization code carries the same subdomain and control plane as the URL
            // above.
            OAuthToken token = await new OAuthService(client, "client-id", "client-secret")
                .ExchangeAuthorizationCodeAsync(new OAuthAuthorizationCode { Subdomain = subdomain, ApiControlPlane = "example.test" }, CancellationToken.None);
            // Both calls use the exchanged token, and the client is returned only after they run.
            client.AddOAuthCredentials(token);
            client.SetOAuthToken(token);
            return client;
        }

        public static string NewTempFolder()
        {
            // CreateDirectory also makes "onboard-tests" if it is missing. Each call gets a new
            // GUID-named folder, and nothing here deletes it.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "onboard-tests", Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
