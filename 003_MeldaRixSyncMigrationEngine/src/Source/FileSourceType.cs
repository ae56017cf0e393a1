/*
 * Identifies where source files come from; unset values default to Invalid.
 */
namespace MeldaRix.Sync.MigrationEngine.Source
{
    public enum FileSourceType
    {
        Invalid,
        DiskSource,
        MeldaRix,
        Box
    }
}
