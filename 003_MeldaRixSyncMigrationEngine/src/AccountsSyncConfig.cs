using MeldaRix.Api.Client;
using MeldaRix.Sync.MigrationEngine.Source;
using System;

namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// Which accounts MeldaRixAccountsSync moves from the source to MeldaRix.
    /// </summary>
    public class AccountsSyncConfig
    {
        public IMeldaRixClient _api { get; set; }
        public IFileSource FileSource { get; set; }
        public bool MigrateUsers { get; set; }
        public bool MigrateGroups { get; set; }
        public bool MigrateClients { get; set; }
        /// <summary>
        /// Whether a user who is already a client on MeldaRix is made an employee.
        /// </summary>
        public bool UpgradeClients { get; set; }
        public CloudTransferDetail CloudTransferDetail { get; set; }
        public IProgress<ProgressValue> ProgressBarWorker { get; set; }
    }
}
