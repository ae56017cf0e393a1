/*
 * Serves the permission helper's user and group lookups against MeldaRix. User lookups call the
 * API once per email and keep the result, found or null, in a concurrent cache; group lookups load
 * the full group list once, on the first request, and then scan it in memory. A separate
 * concurrent map records source accounts with no MeldaRix match:
 * AddToAccountsNotPresentOnMeldarixList fills it and announces each new entry through an event,
 * and CheckAccountsNotPresentOnMeldarixList reads it when a replacement account is needed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine.Helpers;
using User = MeldaRix.Api.Client.Models.User;
using MeldaRix.Api.Client.Exceptions;
using System.Threading;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    /// <summary>
    /// One loaded MeldaRix group; a non-empty Guid is its lookup key, otherwise Name is.
    /// </summary>
    public class SfUsersGroupInfo
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public string Id { get; set; }
        public Uri Url { get; set; }
    }
    /// <summary>
    /// Caches MeldaRix users by email and the group list, and tracks source accounts that have no
    /// MeldaRix match. Email and domain keys compare case-insensitively under the current culture.
    /// </summary>
    public class SfUsersAndGroupsInfoProvider
    {
        private ConcurrentDictionary<string, Uri> _emailIdToMeldaRixUserUriMap = new ConcurrentDictionary<string, Uri>(StringComparer.CurrentCultureIgnoreCase);
        private ConcurrentDictionary<string, User> _emailToMeldaRixUserMap = new ConcurrentDictionary<string, User>(StringComparer.CurrentCultureIgnoreCase);
        private List<SfUsersGroupInfo> _groupInfoList;
        private IMeldaRixClient _apiClient;
        private bool _sfGroupsInitialized;

        private object _initLock = new object();

        public event Action<AccountNotPresentOnSfEventArgs> AccountNotPresentOnSfFoundEvent;

        public class AccountNotPresentOnSfEventArgs : EventArgs
        {
            public string DomainId { get; set; }
            public CurrentToNewSfAccount CurrentToNewSfAccount { get; set; }
        }

        public ConcurrentDictionary<string, CurrentToNewSfAccount> AccountsNotPresentOnMeldarixList = new ConcurrentDictionary<string, CurrentToNewSfAccount>(StringComparer.CurrentCultureIgnoreCase);

        public SfUsersAndGroupsInfoProvider(IMeldaRixClient apiClient)
        {
            Logger.WriteAppLog("SfUsersAndGroupsInfoProvider created");
            _apiClient = apiClient;
        }

        private void InitializeMeldaRixGroupsInfo()
        {
            lock (_initLock)
            {

                if (!_sfGroupsInitialized)
                {
                    _groupInfoList = new List<SfUsersGroupInfo>();
                    // The Migration Tool fills groups keyed by GUID. Other apps fill them by name,
                    // which decides what GetMeldaRixGroupAsync must be given.
                    if (Logger.AppName == "Migration Tool")
                    {
                        MeldaRixApiHelper.FillMeldaRixGroupsInfoGuid(_groupInfoList,_apiClient as ThrottledMeldaRixClient);
                    }
                    else
                    {
                        // This branch takes the returned list, replacing the empty one created
                        // above, while the GUID branch fills the given list in place.
                        _groupInfoList = MeldaRixApiHelper.FillMeldaRixGroupsInfoName(_groupInfoList,_apiClient as ThrottledMeldaRixClient);
                    }

                    // Set only after the list is built, so later calls skip the load.
                    _sfGroupsInitialized = true;
                }
            }
        }

        public async Task<User> GetMeldaRixUserAsync(string meldaRixEmailId, CancellationToken cancellationToken)
        {
            // Blank or whitespace emails return null with no API call and no cache entry.
            if (string.IsNullOrWhiteSpace(meldaRixEmailId))
            {
                return null;
            }

            User meldaRixUser;
            {
                // Two concurrent misses for the same email both call the API and TryAdd keeps the
                // first result stored. A null result is stored too, so an email that was not found
                // is not requested again.
                if (!_emailToMeldaRixUserMap.TryGetValue(meldaRixEmailId, out meldaRixUser))
                {
                    meldaRixUser = await MeldaRixApiHelper.GetMeldaRixUserAsync(meldaRixEmailId, _apiClient, cancellationToken);
                    _emailToMeldaRixUserMap.TryAdd(meldaRixEmailId, meldaRixUser);
                }
            }
            return meldaRixUser;
        }

        public async Task<SfUsersGroupInfo> GetMeldaRixGroupAsync(string groupId, CancellationToken cancellationToken)
        {
            // The flag is read outside the lock. InitializeMeldaRixGroupsInfo re-checks it under
            // the lock, so a duplicate call only waits.
            if (!_sfGroupsInitialized)
            {
                // Runs the synchronous load on a thread-pool thread so the caller's thread is not
                // held while the lock is taken and the list is filled.
                await Task.Run(() => InitializeMeldaRixGroupsInfo());
            }
            if (!string.IsNullOrWhiteSpace(groupId))
            {
                foreach (var group in _groupInfoList)
                {
                    // Exact, case-sensitive comparison with each group's key: a group with Guid g1
                    // matches only g1, not its name, and a group with an empty Guid matches its
                    // Name. The first match wins.
                    if (groupId == (string.IsNullOrEmpty(group.Guid) ? group.Name : group.Guid))
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        public void AddToAccountsNotPresentOnMeldarixList(AccountType accountType, string domainId, string domainAccount)
        {
            // An id already listed is left alone, so its existing mapping, including any
            // NewAccount on it, is kept.
            if (CheckAccountsNotPresentOnMeldarixList(domainId) == null)
            {
                var newAccount = new CurrentToNewSfAccount { AccountType = accountType, CurrentAccount = domainAccount };
                // Of two threads reporting the same id at once, only the one that adds it raises the
                // event.
                if (AccountsNotPresentOnMeldarixList.TryAdd(domainId, newAccount) && AccountNotPresentOnSfFoundEvent != null)
                {
                    // The handler runs synchronously on the reporting thread.
                    AccountNotPresentOnSfFoundEvent(new AccountNotPresentOnSfEventArgs { DomainId = domainId, CurrentToNewSfAccount = newAccount });
                }
            }
        }

        public CurrentToNewSfAccount CheckAccountsNotPresentOnMeldarixList(string domainId)
        {
            try
            {
                CurrentToNewSfAccount newAccount;
                if (AccountsNotPresentOnMeldarixList != null)
                {
                    // A null domainId makes TryGetValue throw ArgumentNullException, which is
                    // caught and logged, so the method returns null instead.
                    if (AccountsNotPresentOnMeldarixList.TryGetValue(domainId, out newAccount))
                    {
                        return newAccount;
                    }
                }
            }
            catch (ArgumentNullException e)
            {
                Logger.WritePermissionFailureLog("[CheckAccountsNotPresentOnMeldarixList] Error : " + e.StackTrace + ", DomainId : " + domainId);
            }
            return null;
        }
    }
}
