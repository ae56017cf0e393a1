/*
 * The result of an account lookup: Type tells which field is filled, the email for users or the
 * group GUID for groups.
 */
using System;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;


namespace Onboard.UI.ThirdPartySources.DiskFileSystem.PermissionMigration
{
    public class DomainAccount
    {
        public AccountType Type { get; set; }
        public string DomainUserEmail { get; set; }
        public string DomainGroupGuid { get; set; }
    }
}
