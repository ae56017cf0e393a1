/*
 * Pairs a source group id and group GUID with a permission level.
 */
namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
	public class GroupPermissionInfo
	{
		public string SourceId { get; set; }
		public string GroupGuid { get; set; }
		public PermissionType Permission { get; set; }
	}
}
