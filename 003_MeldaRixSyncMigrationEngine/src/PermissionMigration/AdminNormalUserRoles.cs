using MeldaRix.Api.Client.Models;
using System.Collections.Generic;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    /// <summary>
    /// Policy for emailing and provisioning
    /// </summary>
    public static class AdminNormalUserRoles
    {
        /// <summary>
        /// issue admin and later versions
        /// </summary>
        public static IList<SafeEnum<UserRole>> AdminUserRoles = new List<SafeEnum<UserRole>>()
        {
                 UserRole.SysAdmin , UserRole.FcAdmin,UserRole.FcResponsibleUserWithAdminPriv,UserRole.FcResponsibleUserWithExecUser, UserRole.FcStandardUserWithAdminPriv,UserRole.FcStandardUserWithExecUser,
                    UserRole.FcUserWithAdminPriv,UserRole.FcUserWithExecPriv,UserRole.ExecUser,UserRole.FcCertifiedUser, UserRole.FcCertifiedUserWithAdmin, UserRole.FcCertifiedUserWithExec,
                    UserRole.IpDocumentComposer,UserRole.IpDocumentAdmin,UserRole.FcPowerUser,UserRole.FcPowerUserWithAdmin,UserRole.FcPowerUserWithExec, UserRole.IpDocumentSender, UserRole.FcUser,
                    UserRole.IpDocumentViewer,UserRole.FcResponsibleUser,UserRole.IpDocumentAdmin,UserRole.FcPowerUserWithExecandAdmin, UserRole.FcCertifiedUserWithExecandAdmin, UserRole.FcStandardUser,
                    UserRole.FcResponsibleUserWithExecandAdmin, UserRole.FcUserWithExecandAdmin
        };

        /// <summary>
        /// any user roles that is not regular user
        /// </summary>
        public static IList<SafeEnum<UserRole>> NormalUserRoles = new List<SafeEnum<UserRole>>()
        {
            UserRole.IpDocumentSender, UserRole.IpDocumentViewer, UserRole.Custom, UserRole.FcUser,UserRole.FcStandardUser,UserRole.FcResponsibleUser, UserRole.SysAdmin
        };
    }
}
