/*
 * Identifies a group account's source; Invalid is zero, so the default.
 */
namespace MeldaRix.Sync.MigrationEngine.Source
{
    public enum AccountGroupType
    {
        Invalid,
        MeldaRixGroup,
        BoxGroup
    }
}
