/*
 * Request body holding an old and a new password, built on the client's OData model type.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    internal class ResetPasswordObject:ODataObject 
    { 
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
