/*
 * Carries the settings for a cloud-sync-to-individual permission migration: the API client, the
 * cancellation token, a progress reporter, user and group info, the file source, switches for
 * which parts to migrate, and a modified-date window.
 */
using MeldaRix.Api.Client;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Threading;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    /// <summary>
    /// Configuration for cloud sync to individual. 
    /// </summary>
    public class CloudSyncToIndividualConfig
    {
        public IMeldaRixClient MeldaRixClient { get; set; }
        /// <summary>
        /// If left unset, this is the default token, which never signals cancellation.
        /// </summary>
        public CancellationToken CancellationToken { get;set; }
        public bool CreateRootFolderForPermissionMigration { get; set; }
        public string RootFolderNameForPermissionMigration { get; set; }
        public bool MigrateMetaData { get; set; }
        public bool ProvisionUsers { get; set; }
        public bool MigrateOwnership { get; set; }
        public bool MigrateUsersPermission { get; set; }
        public bool MigrateGroupsPermission { get; set; }
        public CloudTransferDetail CloudTransferDetail { get; set; }
        public IProgress<ProgressValue> ProgressBarWorker { get; set; }
        public bool IgnoreFilesModifiedOnSF { get; set; }
        /// <summary>
        /// Each date bound has its own switch; unset bools are false and unset dates are
        /// DateTime.MinValue.
        /// </summary>
        public bool UseUpperModifiedDate { get; set; }
        public bool UseLowerModifiedDate { get; set; }
        public DateTime LowerModifiedDate { get; set; }
        public DateTime UpperModifiedDate { get; set; }
        public SfUsersAndGroupsInfoProvider SfUsersAndGroupsInfoProvider { get; set; }
        public IFileSource FileSource { get; set; }
        public bool MigratePersonalFolder { get; set; }
        public bool MigrateSharedFolder { get; set; }
    }
}
