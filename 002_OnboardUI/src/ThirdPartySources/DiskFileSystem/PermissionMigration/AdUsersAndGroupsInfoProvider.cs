/*
 * Resolves a domain account id into a cached DomainAccount and asks the directory wrapper only
 * when the id is not already cached. An id is treated as a user when the wrapper returns an email
 * for it; otherwise it is recorded as a group with whatever group GUID the wrapper returns.
 * Results stay in a concurrent dictionary for the provider's lifetime, so later calls for an id
 * that is already cached return the same object.
 */
using System;
using System.Collections.Concurrent;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;

namespace Onboard.UI.ThirdPartySources.DiskFileSystem.PermissionMigration
{

    public class AdUsersAndGroupsInfoProvider
    {
        private ActiveDirectoryWrapper _activeDirectoryWrapper;

        public ActiveDirectoryWrapper ActiveDirectoryWrapper
        {
            get { return _activeDirectoryWrapper; }
        }

        private ConcurrentDictionary<string, DomainAccount> _domainIDToInfoMap = new ConcurrentDictionary<string, DomainAccount>();

        public AdUsersAndGroupsInfoProvider(ActiveDirectoryWrapper activeDirectoryHelper)
        {
            Logger.WriteAppLog("AdUsersAndGroupsInfoProvider created");
            this._activeDirectoryWrapper = activeDirectoryHelper;
        }

        public DomainAccount GetUserOrGroupFromAD(string domainID)
        {           
            DomainAccount adEntryInfo = null;
            string domainUserEmail = "";
            lock (domainID)
            {
                if (!this._domainIDToInfoMap.TryGetValue(domainID, out adEntryInfo))
                {
                    //Check if Domain ID is of user type
                    domainUserEmail = this._activeDirectoryWrapper.GetUserEmailId(domainID);
                    // The id counts as a user unless the returned email is exactly the empty
                    // string.
                    if (domainUserEmail != "")
                    {
                        adEntryInfo = new DomainAccount()
                        {
                            Type = AccountType.User,
                            DomainUserEmail = domainUserEmail
                        };
                        this._domainIDToInfoMap.TryAdd(domainID, adEntryInfo);
                    }
                    else
                    {
                        //Check if Domain ID is of group type
                        var domainGroupGuid = this._activeDirectoryWrapper.GetGroupGuid(domainID);
                        // Whatever GetGroupGuid returns is cached, so the wrapper is not asked
                        // again for this id by this provider.
                        adEntryInfo = new DomainAccount()
                        {
                            Type = AccountType.Group,
                            DomainGroupGuid = domainGroupGuid
                        };
                        this._domainIDToInfoMap.TryAdd(domainID, adEntryInfo);
                    }
                }
                return adEntryInfo;
            }
        }
    }
}
