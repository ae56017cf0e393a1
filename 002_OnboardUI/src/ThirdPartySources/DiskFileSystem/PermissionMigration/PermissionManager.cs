/*
 * Turns a folder's NTFS security into permission records for the transfer. GetOwnerInfoAsync reads
 * the owner. GetOtherUsersInfo and GetGroupsPermissionInfo both go through AllowedAccounts, which
 * reads the ACL, keeps the Allow rules, merges them per account, looks each account up in Active
 * Directory and reduces its rights to one PermissionType; the two readers then split that result
 * by account type. Account names come from AccountOf, so an account that no longer exists keeps
 * its SID string. The lookup provider is built once, on first use, around the
 * ActiveDirectoryWrapper that the Unity container resolves.
 */
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;
using Onboard.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace Onboard.UI.ThirdPartySources.DiskFileSystem.PermissionMigration
{
    /// <summary>
    /// Reads a folder's owner and the users and groups its NTFS ACL allows in, each account turned into the email or
    /// group GUID Active Directory knows it by.
    /// </summary>
    public class PermissionManager
    {
        /// <summary>
        /// Lazy, so the container is only asked on the first lookup and not when the type loads;
        /// every later call from any of the readers and from GetGroupGuid shares this one provider.
        /// </summary>
        private static readonly Lazy<AdUsersAndGroupsInfoProvider> _adUsersAndGroups = new Lazy<AdUsersAndGroupsInfoProvider>(
            () => new AdUsersAndGroupsInfoProvider(UnityContainerProvider.Current.UnityContainer.Resolve<ActiveDirectoryWrapper>()));

        /// <summary>
        /// The token goes to Task.Run, so it is checked before the work starts; once the work is
        /// running, the ACL read and the lookup run to the end.
        /// </summary>
        public static Task<UserPermissionInfo> GetOwnerInfoAsync(string path, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                // The owner is read as a SecurityIdentifier and then translated, so an owner whose
                // account is gone still gives its SID string and does not throw.
                string owner = AccountOf(Directory.GetAccessControl(path).GetOwner(typeof(SecurityIdentifier)));
                // The record always carries PermissionType.Owner and the lookup's DomainUserEmail,
                // whatever type of account the owner is.
                return new UserPermissionInfo { SourceId = owner, EmailId = _adUsersAndGroups.Value.GetUserOrGroupFromAD(owner).DomainUserEmail, Permission = PermissionType.Owner };
            }, cancellationToken);
        }

        /// <summary>
        /// ToList makes the directory lookups run now, so the caller gets a fixed list. Each call
        /// reads the ACL again and looks up every account, including the groups it then drops.
        /// </summary>
        public static IEnumerable<UserPermissionInfo> GetOtherUsersInfo(string path)
        {
            return AllowedAccounts(path)
                .Where(account => account.Item2.Type == AccountType.User)
                .Select(account => new UserPermissionInfo { SourceId = account.Item1, EmailId = account.Item2.DomainUserEmail, Permission = account.Item3 })
                .ToList();
        }

        /// <summary>
        /// Same as GetOtherUsersInfo, keeping only the accounts the lookup marks as Group and
        /// taking their DomainGroupGuid.
        /// </summary>
        public static IEnumerable<GroupPermissionInfo> GetGroupsPermissionInfo(string path)
        {
            return AllowedAccounts(path)
                .Where(account => account.Item2.Type == AccountType.Group)
                .Select(account => new GroupPermissionInfo { SourceId = account.Item1, GroupGuid = account.Item2.DomainGroupGuid, Permission = account.Item3 })
                .ToList();
        }

        /// <summary>
        /// Calls the wrapper directly, so this takes a DOMAIN\name and not a SID. It returns null
        /// when no group matches, and also while the wrapper has no connection, because its FindOne
        /// then returns null.
        /// </summary>
        public string GetGroupGuid(string domainId)
        {
            return _adUsersAndGroups.Value.ActiveDirectoryWrapper.GetGroupGuid(domainId);
        }

        /// <summary>
        /// Each account the ACL allows (its own and inherited rules together), with its rights mapped to one
        /// permission.
        /// </summary>
        private static IEnumerable<Tuple<string, DomainAccount, PermissionType>> AllowedAccounts(string path)
        {
            // Explicit and inherited rules are both read, with identities given as SIDs. Deny
            // rules are dropped and subtract nothing. The rights of one account's rules are OR-ed
            // before mapping; for example, an inherited ReadAndExecute and an explicit Write for
            // one group give a mask that has WriteData but not Delete, so the group maps to Write.
            return Directory.GetAccessControl(path)
                .GetAccessRules(true, true, typeof(SecurityIdentifier))
                .Cast<FileSystemAccessRule>()
                .Where(rule => rule.AccessControlType == AccessControlType.Allow)
                .GroupBy(rule => AccountOf(rule.IdentityReference))
                .Select(rules => Tuple.Create(rules.Key, _adUsersAndGroups.Value.GetUserOrGroupFromAD(rules.Key),
                    PermissionOf(rules.Aggregate((FileSystemRights)0, (rights, rule) => rights | rule.FileSystemRights))));
        }

        /// <summary>
        /// DOMAIN\name, or the SID when no account has it any more.
        /// </summary>
        private static string AccountOf(IdentityReference identity)
        {
            try
            {
                // Translate throws IdentityNotMappedException for a SID that no account maps to,
                // such as a deleted user; in that case identity.Value, the SID string, is used.
                return identity.Translate(typeof(NTAccount)).Value;
            }
            catch (IdentityNotMappedException)
            {
                return identity.Value;
            }
        }

        /// <summary>
        /// Checks go from broadest to narrowest and the first match wins. FullControl, Modify and
        /// Read need all of their bits; WriteData and Delete need only their own bit. For example,
        /// ReadData alone lacks the other bits of Read and falls through to ListFolderContents.
        /// </summary>
        private static PermissionType PermissionOf(FileSystemRights rights)
        {
            if ((rights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
            {
                return PermissionType.FullControl;
            }
            if ((rights & FileSystemRights.Modify) == FileSystemRights.Modify)
            {
                return PermissionType.Modify;
            }
            if ((rights & FileSystemRights.WriteData) != 0)
            {
                return PermissionType.Write;
            }
            if ((rights & FileSystemRights.Delete) != 0)
            {
                return PermissionType.Delete;
            }
            if ((rights & FileSystemRights.Read) == FileSystemRights.Read)
            {
                return PermissionType.Read;
            }
            return PermissionType.ListFolderContents;
        }
    }
}
