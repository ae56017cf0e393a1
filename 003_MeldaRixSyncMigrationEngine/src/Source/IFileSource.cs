using MeldaRix.Sync.MigrationEngine.Source.Auth;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Source
{
    /// <summary>
    /// One source storage system that content is moved from, exposing its account members and
    /// folder trees.
    /// </summary>
    public interface IFileSource
    {
        /// <summary>
        /// Credentials for the source, settable so a caller can supply them before any request.
        /// </summary>
        IAuthInfo AuthInfo { get; set; }

        /// <summary>
        /// Identifies this source instance.
        /// </summary>
        string SourceId { get; }

        /// <summary>
        /// Tells which kind of storage system this source is.
        /// </summary>
        FileSourceType SourceType { get; }

        /// <summary>
        /// Makes a request to refresh session token if required.
        /// </summary>
        /// <returns>Returns a task.</returns>
        Task RefreshAuth();

        /// <summary>
        /// Makes a request to get all account users.
        /// </summary>
        /// <param name="token">CancellationToken</param>
        /// <returns>IEnumerable of IAccountUser</returns>
        Task<IEnumerable<IAccountUser>> GetAllAccountUsersAsync(CancellationToken token);

        /// <summary>
        /// Makes a request to get all account groups.
        /// </summary>
        /// <param name="token">CancellationToken</param>
        /// <returns>IEnumerable of IAccountGroup</returns>
        Task<IEnumerable<IAccountGroup>> GetAllAccountGroupsAsync(CancellationToken token);

        /// <summary>
        /// Makes a request to get all associated clients.
        /// </summary>
        /// <param name="token">CancellationToken</param>
        /// <returns>IEnumerable of IAccountUser</returns>
        Task<IEnumerable<IAccountUser>> GetAllAccountClientsAsync(CancellationToken token);

        /// <summary>
        /// Makes a request to get all shared folders wrapped inside a helper structure.
        /// </summary>
        /// <returns>ISourceFolder instance</returns>
        Task<ISourceFolder> GetSharedFolders(CancellationToken cancellationToken);
    }
}
