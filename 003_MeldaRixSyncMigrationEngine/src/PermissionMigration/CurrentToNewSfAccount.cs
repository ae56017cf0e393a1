/*
 * Serializable mapping from a current account to a new one; only a non-empty NewAccount is used
 * for lookups.
 */
namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
	[System.Serializable]
	public class CurrentToNewSfAccount
	{
		public AccountType AccountType { get; set; }
		public string CurrentAccount { get; set; }
		public string NewAccount { get; set; }
		public string NewAccountGuid { get; set; }
		public bool? IsVerfified { get; set; }
	}
}
