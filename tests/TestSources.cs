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
using Xunit;

// The program's state (logger, transfer details, registry, the stand-in's accounts) is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Onboard.Tests
{
    /// <summary>
    /// A source folder over a folder on disk, as the engine's callers hand it one.
    /// </summary>
    internal class TempSourceFolder : ISourceFolder
    {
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
        public FolderType FolderType => FolderType.DiskFolder;

        public UserPermissionInfo Owner { get; set; }
        public List<UserPermissionInfo> Users { get; set; } = new List<UserPermissionInfo>();
        public List<GroupPermissionInfo> Groups { get; set; } = new List<GroupPermissionInfo>();

        public Task<IEnumerable<ISourceFolder>> GetChildFoldersAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<IEnumerable<ISourceFolder>>(_directory.GetDirectories().Select(d => new TempSourceFolder(d.FullName, this)).ToList());
        }

        public Task<IEnumerable<ISourceFile>> GetChildFilesAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<IEnumerable<ISourceFile>>(_directory.GetFiles().Select(f => new TempSourceFile(f.FullName, this)).ToList());
        }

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
        public FileType FileType => FileType.DiskFile;
        public long Size => _file.Length;
        public DateTime? CreationTime => _file.CreationTimeUtc;
        public DateTime? LastModifiedTime => _file.LastWriteTimeUtc;
        public Task<Stream> GetContent(CancellationToken cancellationToken) => Task.FromResult<Stream>(_file.OpenRead());
        public Task DeleteCachedFile() => Task.FromResult(0);
    }

    internal static class TestCloud
    {
        /// <summary>
        /// A client signed in to a new account of the stand-in, the way UploadService signs in.
        /// </summary>
        public static async Task<ThrottledMeldaRixClient> SignInAsync(PauseToken pauseToken = default(PauseToken))
        {
            string subdomain = "t" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var client = new ThrottledMeldaRixClient($"https://{subdomain}.example.test/sf/v3", pauseToken, false);
            OAuthToken token = await new OAuthService(client, "client-id", "client-secret")
                .ExchangeAuthorizationCodeAsync(new OAuthAuthorizationCode { Subdomain = subdomain, ApiControlPlane = "example.test" }, CancellationToken.None);
            client.AddOAuthCredentials(token);
            client.SetOAuthToken(token);
            return client;
        }

        public static string NewTempFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "onboard-tests", Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
