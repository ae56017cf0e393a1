/*
 * Carries the settings for one sync-to-individual run: the MeldaRix client and cancellation token,
 * the source folders, flags choosing whether ownership, user and group permissions are migrated,
 * root-folder and metadata options, and a modified-date window whose two bounds each come with
 * their own Use flag. It holds no logic; every member is a settable property.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using MeldaRix.Api.Client;
using MeldaRix.Sync.MigrationEngine.Source;
using MeldaRix.Sync.MigrationEngine.Helpers;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    public class SyncToIndividualConfig
    {
        public IMeldaRixClient MeldaRixClient { get; set; }     
        public CancellationToken CancellationToken { get; set; }
        public bool CreateRootFolderForPermissionMigration { get; set; }
        public string RootFolderNameForPermissionMigration { get; set; }
        public bool MigrateMetaData { get; set; }
        public bool ProvisionUsers { get; set; }
        public bool MigrateOwnership { get; set; }
        public bool MigrateUsersPermission { get; set; }
        public bool MigrateGroupsPermission { get; set; }

        public TransferDetail TransferDetail { get; set; }
        
        public IProgress<ProgressValue> ProgressBarWorker { get; set; }

        public bool IgnoreFilesModifiedOnSF { get; set; }
        public bool UseUpperModifiedDate { get; set; }

        public bool UseLowerModifiedDate { get; set; }

        public DateTime LowerModifiedDate { get; set; }

        public DateTime UpperModifiedDate { get; set; }

        public IEnumerable<ISourceFolder> SourceFolderList { get; set; }

        public SfUsersAndGroupsInfoProvider SfUsersAndGroupsInfoProvider { get; set; }
    }
}
