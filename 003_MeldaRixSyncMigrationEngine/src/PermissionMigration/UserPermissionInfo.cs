/*
 * Holds a source-side id and an email address together with a PermissionType value.
 */
using MeldaRix.Sync.MigrationEngine.Extensions;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    public class UserPermissionInfo
    {
        public string SourceId { get; set; }

        public string EmailId { get; set; }

        public PermissionType Permission { get; set; }
    }
}
