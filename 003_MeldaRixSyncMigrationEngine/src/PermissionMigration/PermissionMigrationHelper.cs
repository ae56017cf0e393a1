/*
 * Turns a source folder's permission records into MeldaRix access controls in three phases.
 * FillSourcePermissionInfo copies owner, user and group entries into a FolderPermissionInfo.
 * FillMeldaRixPermissionInfo then resolves each selected entry to a MeldaRix user or group through
 * the shared static provider, falling back to a replacement account from the provider's
 * not-present list. ApplyPermissionsAsync finally builds one access control per resolved principal
 * and posts them to the target folder. The calls must run in that order on the same
 * FolderPermissionInfo, since each phase reads fields the previous one wrote, and unresolved
 * principals and failed API calls go to the permission failure log instead of being thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine.Helpers;
using Item = MeldaRix.Api.Client.Models.Item;
using User = MeldaRix.Api.Client.Models.User;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    /// <summary>
    /// Static helper that builds folder access controls from source permission info, resolves
    /// principals on MeldaRix and applies them. All lookups go through the static provider, which
    /// must be set before any Fill or Apply call.
    /// </summary>
    public static class PermissionMigrationHelper
    {
        #region Public
        /// <summary>
        /// Process-wide instance used by every resolution method here; replacing it mid-run changes
        /// which caches and not-present list later lookups see.
        /// </summary>
        public static SfUsersAndGroupsInfoProvider SfUsersAndGroupsInfoProvider { get; set; }

        /// <summary>
        /// Builds the whole list of controls before sending anything, then creates them one by one,
        /// so a failed create for one principal does not stop the others.
        /// </summary>
        public static async Task ApplyPermissionsAsync(bool deleteExistingPermissions, bool shareWithOwner, bool shareWithOtherUsers, bool shareWithGroups, IMeldaRixClient apiClient, FolderPermissionInfo folderPermissionInfo, Uri meldaRixFolderUri, CancellationToken cancellationToken)
        {
            // Runs before any control is built, so inherited permissions are removed even when no
            // new control is created afterwards.
            if (deleteExistingPermissions)
            {
                await Helpers.MeldaRixApiHelper.DeleteInheritedPermissions(apiClient, meldaRixFolderUri, cancellationToken);
            }

            List<AccessControl> accessControls = new List<AccessControl>();

            //owner
            if (shareWithOwner)
            {
                // AccountExistsOnSF is expected to be set by FillMeldaRixPermissionInfo, so that
                // call must run first with the same owner flag.
                if (folderPermissionInfo.OwnerInfo.AccountExistsOnSF)
                {
                    var accessControl = new AccessControl
                    {
                        Principal = new Principal
                        {
                            url = folderPermissionInfo.OwnerInfo.MeldaRixUserUri
                        }
                    };
                    FillAccessControlPermissions(accessControl, folderPermissionInfo.OwnerInfo.Permission);
                    accessControls.Add(accessControl);
                }
                else
                {
                    await Logger.WritePermissionFailureLog("Sharing of folder {0} created by {1} with account {2} failed because the account is not present on MeldaRix", folderPermissionInfo.SourceFolder.DisplayName, folderPermissionInfo.SourceFolder.Creator, folderPermissionInfo.OwnerInfo.EmailId);
                }
            }

            //others
            if (shareWithOtherUsers)
            {
                // Entries are handled in list order and each unresolved one is logged on its own,
                // so a folder shared with three missing accounts writes three log lines.
                foreach (var folderUserInfo in folderPermissionInfo.OtherUsers)
                {
                    if (folderUserInfo.AccountExistsOnSF)
                    {
                        var accessControl = new AccessControl
                        {
                            Principal = new Principal
                            {
                                url = folderUserInfo.MeldaRixUserUri
                            }
                        };
                        FillAccessControlPermissions(accessControl, folderUserInfo.Permission);
                        accessControls.Add(accessControl);
                    }
                    else
                    {
                        await Logger.WritePermissionFailureLog("Sharing of folder {0} created by {1} with account {2} failed because the account is not present on MeldaRix", folderPermissionInfo.SourceFolder.DisplayName, folderPermissionInfo.SourceFolder.Creator, folderUserInfo.EmailId);
                    }
                }
            }

            //groups
            if (shareWithGroups)
            {
                // The group URL is rewritten by a case-sensitive replace of every occurrence: a
                // URL ending in ActiveDirectoryGroups(g1) becomes one ending in Groups(g1), and a
                // URL without that text passes through unchanged.
                foreach (var folderGroupInfo in folderPermissionInfo.Groups)
                {
                    // Groups named "Super Users" that are absent on MeldaRix are skipped silently
                    // rather than logged.
                    if (folderGroupInfo.GroupExistsOnSF)
                    {
                        //replace ActiveDirectoryGroups with Groups in principal url
                        var accessControl = new AccessControl
                        {
                            Principal = new Principal
                            {
                                url = new Uri(folderGroupInfo.SfGroupUrl.ToString().Replace("ActiveDirectoryGroups", "Groups"))
                            }
                        };
                        FillAccessControlPermissions(accessControl, folderGroupInfo.Permission);
                        accessControls.Add(accessControl);
                    }
                    else if (!folderGroupInfo.SourceId.Equals("Super Users"))
                    {
                        await Logger.WritePermissionFailureLog("Sharing of folder {0} created by {1} with group {2} failed because the group is not present on MeldaRix or there is ambiguity in group name", folderPermissionInfo.SourceFolder.DisplayName, folderPermissionInfo.SourceFolder.Creator, folderGroupInfo.SourceId);
                    }
                }
            }

            // Each create is caught on its own so the loop moves on after a failure, but the
            // filter lets OperationCanceledException escape, so a cancelled run stops instead of
            // logging every remaining control as an error.
            foreach (var accessControl in accessControls)
            {
                try
                {

                    await apiClient.AccessControls.CreateByItem(meldaRixFolderUri, accessControl, false,
                        false).ExecuteAsync(cancellationToken);
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {

                    await Logger.WritePermissionFailureLog("Error in applying permissions. {0}", ex.Message);
                }
                
            }
        }

        /// <summary>
        /// Maps a source permission onto MeldaRix flags. Flags not set here are left at their
        /// defaults. Owner and FullControl also get CanManagePermissions. Any unlisted value, like
        /// ListFolderContents, grants view only.
        /// </summary>
        private static void FillAccessControlPermissions(AccessControl accessControl, PermissionType permission)
        {
            // Example: Write sets CanDownload and CanUpload; Delete sets CanDelete and CanDownload
            // but not CanUpload. Only ListFolderContents and unlisted values set CanView; every
            // other case leaves it at its default.
            switch (permission)
            {
                case PermissionType.Owner:
                case PermissionType.FullControl:
                    accessControl.CanDelete = true;
                    accessControl.CanDownload = true;
                    accessControl.CanUpload = true;
                    accessControl.CanManagePermissions = true;
                    break;
                case PermissionType.Modify:
                    accessControl.CanDelete = true;
                    accessControl.CanDownload = true;
                    accessControl.CanUpload = true;
                    break;
                case PermissionType.Write:
                    accessControl.CanDownload = true;
                    accessControl.CanUpload = true;
                    break;
                case PermissionType.Delete:
                    accessControl.CanDelete = true;
                    accessControl.CanDownload = true;
                    break;
                case PermissionType.Read:
                    accessControl.CanDownload = true;
                    break;
                case PermissionType.ListFolderContents:
                    accessControl.CanView = true;
                    break;
                default:
                    accessControl.CanView = true;
                    break;
            }
        }

        /// <summary>
        /// Users and groups are appended, never cleared, so calling twice with the same lists
        /// doubles the entries; null or empty lists add nothing. OwnerInfo is replaced only when an
        /// owner is given, otherwise its earlier value stays.
        /// </summary>
        public static void FillSourcePermissionInfo(FolderPermissionInfo folderPermissionInfo, UserPermissionInfo userPermissionInfo = null, IEnumerable<UserPermissionInfo> otherUsersPermissionInfoList = null, IEnumerable<GroupPermissionInfo> groupsPermissionInfoList = null)
        {
            //owner
            if (userPermissionInfo != null)
            {
                folderPermissionInfo.OwnerInfo = new FolderUserInfo
                {
                    SourceId = userPermissionInfo.SourceId,
                    EmailId = userPermissionInfo.EmailId,
                    Permission = userPermissionInfo.Permission
                };
            }
            
            //others
            if (otherUsersPermissionInfoList != null && otherUsersPermissionInfoList.Count() != 0)
            {
                foreach (var otherUserInfo in otherUsersPermissionInfoList)
                {
                    folderPermissionInfo.OtherUsers.Add(new FolderUserInfo
                    {
                        SourceId = otherUserInfo.SourceId,
                        EmailId = otherUserInfo.EmailId,
                        Permission = otherUserInfo.Permission
                    });
                }
            }

            //groups
            if (groupsPermissionInfoList != null && groupsPermissionInfoList.Count() != 0)
            {
                foreach (var groupInfo in groupsPermissionInfoList)
                {
                    // Only groups carry GroupGuid; it later decides whether the group is looked up
                    // by GUID or by SourceId.
                    folderPermissionInfo.Groups.Add(new FolderGroupInfo
                    {
                        SourceId = groupInfo.SourceId,
                        GroupGuid = groupInfo.GroupGuid,
                        Permission = groupInfo.Permission
                    });
                }
            }
        }

        /// <summary>
        /// Resolves MeldaRix principals for the selected categories in sequence. The flags should
        /// match those later passed to ApplyPermissionsAsync.
        /// </summary>
        public static async Task FillMeldaRixPermissionInfo(FolderPermissionInfo folderPermissionInfo, bool ownership, bool otherUsersPermission, bool groupsPermission, CancellationToken cancellationToken)
        {
            // OwnerInfo is dereferenced when ownership is true, so FillSourcePermissionInfo must
            // have supplied an owner first.
            if (ownership)
            {
                await FillMeldaRixInfoForUser(folderPermissionInfo.OwnerInfo, cancellationToken);
            }

            if (otherUsersPermission)
            {
                // Lookups run one after another; the provider caches users by email, so an address
                // repeated across entries costs one API request.
                foreach (var folderUserInfo in folderPermissionInfo.OtherUsers)
                {
                    await FillMeldaRixInfoForUser(folderUserInfo, cancellationToken);
                }
            }

            if (groupsPermission)
            {
                foreach (var folderGroupInfo in folderPermissionInfo.Groups)
                {
                    await FillMeldaRixInfoForGroup(folderGroupInfo, cancellationToken);
                }
            }
            return;
        }
        #endregion
        #region Private

        /// <summary>
        /// Tries the entry's EmailId first, then a replacement account mapped from SourceId. When
        /// the replacement is used, EmailId is overwritten with its Username, so later failure
        /// messages name the new account. If both fail, MeldaRixUserUri is left as it was.
        /// </summary>
        private static async Task FillMeldaRixInfoForUser(FolderUserInfo folderUserInfo, CancellationToken cancellationToken)
        {
            var sfUser = await SfUsersAndGroupsInfoProvider.GetMeldaRixUserAsync(folderUserInfo.EmailId, cancellationToken);
            
            if (sfUser != null)
            {
                folderUserInfo.MeldaRixUserUri = sfUser.url;
            }
            else
            {
                //try to find closest match
                sfUser = await GetAlternateMeldarixUser(folderUserInfo, cancellationToken);
                if (sfUser != null)
                {
                    folderUserInfo.EmailId = sfUser.Username;
                    folderUserInfo.MeldaRixUserUri = sfUser.url;
                }
            }
        }

        private static async Task FillMeldaRixInfoForGroup(FolderGroupInfo folderGroupInfo, CancellationToken cancellationToken)
        {
            // Example: with GroupGuid empty and SourceId Sales the lookup key is Sales; with
            // GroupGuid set, the GUID is used and SourceId is ignored. The key kind has to match
            // how the provider's group list was loaded.
            var sfGroup = await SfUsersAndGroupsInfoProvider.GetMeldaRixGroupAsync(string.IsNullOrEmpty(folderGroupInfo.GroupGuid) ? folderGroupInfo.SourceId : folderGroupInfo.GroupGuid, cancellationToken);

            // A direct hit keeps SourceId as given and refreshes GroupGuid from the match.
            if (sfGroup != null)
            {
                folderGroupInfo.SfGroupId = sfGroup.Id;
                folderGroupInfo.GroupGuid = sfGroup.Guid;
                folderGroupInfo.SfGroupUrl = sfGroup.Url;
            }
            else
            {
                //try to find closest match
                sfGroup = await GetAlternateMeldarixGroup(folderGroupInfo, cancellationToken);
                if (sfGroup != null)
                {
                    // The fallback renames the entry to the replacement group's name, so later
                    // failure logs show that name.
                    folderGroupInfo.SourceId = sfGroup.Name;
                    folderGroupInfo.SfGroupId = sfGroup.Id;
                    folderGroupInfo.SfGroupUrl = sfGroup.Url;
                    folderGroupInfo.GroupGuid = sfGroup.Guid;
                }
            }
        }

        private static async Task<User> GetAlternateMeldarixUser(FolderUserInfo folderUserInfo, CancellationToken cancellationToken)
        {
            // The not-present list is keyed by source id, not email; no entry, or one with an
            // empty NewAccount, means no replacement is known and null is returned.
            var currentToNewAccount = SfUsersAndGroupsInfoProvider.CheckAccountsNotPresentOnMeldarixList(folderUserInfo.SourceId);
            if (currentToNewAccount != null && !string.IsNullOrEmpty(currentToNewAccount.NewAccount))
            {
                return await SfUsersAndGroupsInfoProvider.GetMeldaRixUserAsync(currentToNewAccount.NewAccount, cancellationToken);                
            }
            return null;
        }

        private static async Task<SfUsersGroupInfo> GetAlternateMeldarixGroup(FolderGroupInfo folderGroupInfo, CancellationToken cancellationToken)
        {
            var currentToNewAccount = SfUsersAndGroupsInfoProvider.CheckAccountsNotPresentOnMeldarixList(folderGroupInfo.SourceId);
            if (currentToNewAccount != null && !string.IsNullOrEmpty(currentToNewAccount.NewAccount))
            {
                // Prefers the replacement's GUID and falls back to its name, mirroring the key
                // choice in FillMeldaRixInfoForGroup.
                return await SfUsersAndGroupsInfoProvider.GetMeldaRixGroupAsync(string.IsNullOrEmpty(currentToNewAccount.NewAccountGuid) ? currentToNewAccount.NewAccount : currentToNewAccount.NewAccountGuid, cancellationToken);
            }
            return null;
        }
        #endregion
    }
}
