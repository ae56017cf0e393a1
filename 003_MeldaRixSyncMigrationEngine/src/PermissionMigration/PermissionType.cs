/*
 * Lists the permission kinds, from Owner to ListFolderContents, as named values.
 */
namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    public enum PermissionType
    {
        Owner,
        FullControl,
        Write,
        Read,
        Modify,
        Delete,
        ListFolderContents
    }
}
