/*
 * Distinguishes whether an account is an individual user or a group.
 */
namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    public enum AccountType
    {
        User,
        Group
    }
}
