using MeldaRix.Api.Client;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// What MigrationAnalyzer surveys and where its findings go.
    /// </summary>
    public class PreAnalysisConfig
    {
        public IEnumerable<ISourceFolder> RootDirectoryList { get; set; }
        public IMeldaRixClient MeldaRixClient { get; set; }
        public Uri MeldaRixFolderUri { get; set; }
        /// <summary>
        /// Whether each root folder is matched against a subfolder of its own name in MeldaRixFolderUri.
        /// </summary>
        public bool SourceFolderInsideSFRoot { get; set; }
        public TransferDetail TransferDetail { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public bool FilesDiffOnly { get; set; }
        public bool IgnoreFilesModifiedOnSF { get; set; }
        public bool UseUpperModifiedDate { get; set; }
        public bool UseLowerModifiedDate { get; set; }
        public DateTime LowerModifiedDate { get; set; }
        public DateTime UpperModifiedDate { get; set; }
        /// <summary>
        /// Whether owners, users and groups (as the three flags below choose) missing on MeldaRix are recorded.
        /// </summary>
        public bool GenerateMissingSfAccountsMap { get; set; }
        public bool OwnersPermission { get; set; }
        public bool UsersPermission { get; set; }
        public bool GroupsPermission { get; set; }
        public SfUsersAndGroupsInfoProvider SfUsersAndGroupsInfoProvider { get; set; }
    }
}
