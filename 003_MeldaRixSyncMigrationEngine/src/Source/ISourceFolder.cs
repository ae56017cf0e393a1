using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.Source
{
    /// <summary>
    /// Explicit numeric values keep stored or serialized folder types stable, matching the values
    /// in FileType.
    /// </summary>
    public enum FolderType
    {
        DiskFolder = 0,
        MeldaRixFolder = 1,
        BoxFolder = 2,
    }

    /// <summary>
    /// A folder on the source whose children and permissions are read lazily and asynchronously so
    /// large trees can be walked on demand.
    /// </summary>
    public interface ISourceFolder : ISourceItem
    {
        /// <summary>
        /// Gives back all folders in this folder branch.
        /// </summary>
        /// <returns>List with items of type ISourceFolder.</returns>
        Task<IEnumerable<ISourceFolder>> GetChildFoldersAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gives back all files in this folder branch.
        /// </summary>
        /// <returns>List with items of type ISourceFile.</returns>
        Task<IEnumerable<ISourceFile>> GetChildFilesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// FolderType of the implementation.
        /// </summary>
        FolderType FolderType { get; }

        /// <summary>
        /// Returns owner's permission info object.
        /// </summary>
        Task<UserPermissionInfo> GetOwnerPermissionInfoAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns users other than owner's permission info object.
        /// </summary>
        Task<IEnumerable<UserPermissionInfo>> GetOtherUsersPermissionInfoAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Returns groups' permission info object.
        /// </summary>
        Task<IEnumerable<GroupPermissionInfo>> GetGroupsPermissionInfoAsync(CancellationToken cancellationToken);
    }
}
