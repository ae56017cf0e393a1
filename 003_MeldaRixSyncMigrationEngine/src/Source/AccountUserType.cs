/*
 * Identifies a user account's source; Invalid is zero, so the default.
 */
namespace MeldaRix.Sync.MigrationEngine.Source
{
    public enum AccountUserType
    {
        Invalid,
        DiskUser,
        MeldaRixUser,
        BoxUser
    }
}
