/*
 * Copies each source user's home folder, and optionally the source's shared folders, into matching
 * destination folders through two queues. MigratePermissions queues the non-excluded users, and a
 * single analysis task resolves each one to a destination root folder and feeds the migrate queue.
 * Two worker tasks drain that queue, running one cloud sync per entry. The int-backed
 * IsAnalysisDone flag tells workers when no more entries can arrive.
 */
using Newtonsoft.Json;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    public class CloudSyncToIndividuals
    {
        /// <summary>
        /// Users waiting for analysis; filled before the analysis task starts and drained only by
        /// that task.
        /// </summary>
        ConcurrentQueue<IAccountUser> _folderAnalyseQueue;
        /// <summary>
        /// Entries ready to sync, produced by the analysis task plus at most one shared-folders
        /// entry, and consumed by the worker tasks.
        /// </summary>
        ConcurrentQueue<TransferInfo> _folderMigrateQueue;
        IMeldaRixClient _meldaRixClient;
        bool _migrateMetaData;
        private bool IsAnalysisDone
        {
            get
            {
                // A compare-exchange that never changes the field gives an interlocked read, so
                // migration workers on other threads see the flag once the analysis task sets it.
                return Interlocked.CompareExchange(ref _intForIsAnalysisDoneBool, 0, 0) != 0;
            }
            set
            {
                // Exchange stores 1 or 0 atomically, pairing with the interlocked read in the
                // getter.
                Interlocked.Exchange(ref _intForIsAnalysisDoneBool, value ? 1 : 0);
            }
        }

        #region private fields

        bool _provisionUsers;
        CloudTransferDetail _cloudTransferDetail;
        IProgress<ProgressValue> _progressBarWorker;
        bool _ownership;
        bool _usersPermission;
        bool _groupsPermission;
        bool _ignoreFilesModifiedOnSF;
        SfUsersAndGroupsInfoProvider _sfUsersAndGroupsInfoProvider;

        //for modified date filter
        bool _useUpperModifiedDate;
        bool _useLowerModifiedDate;
        DateTime _lowerModifiedDate;
        DateTime _upperModifiedDate;
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Backing store for IsAnalysisDone; an int because the Interlocked calls used here take
        /// int, not bool.
        /// </summary>
        int _intForIsAnalysisDoneBool;
        private bool _migratePersonalFolders;
        private bool _migrateSharedFolders;
        private IFileSource _fileSource;

        /// <summary>
        /// Email-to-root-folder cache, null results included; a plain Dictionary suffices because
        /// only the single analysis task touches it.
        /// </summary>
        Dictionary<string, Uri> _userToRootFolderUriMap = new Dictionary<string, Uri>();
        readonly int PERMISSION_MIGRATION_NUMTHREADS = 2;
        readonly string NEW_USERS_PASSWORD = "Password123";

        #endregion


        /// <summary>
        /// Settings are read from the config only here, so reassigning a config property later does
        /// not affect this instance.
        /// </summary>
        public CloudSyncToIndividuals(CloudSyncToIndividualConfig cloudSyncToIndividualConfig)
        {
            _cancellationToken = cloudSyncToIndividualConfig.CancellationToken;
            _meldaRixClient = cloudSyncToIndividualConfig.MeldaRixClient;
            _migrateMetaData = cloudSyncToIndividualConfig.MigrateMetaData;
            _provisionUsers = cloudSyncToIndividualConfig.ProvisionUsers;
            _cloudTransferDetail = cloudSyncToIndividualConfig.CloudTransferDetail;
            _ownership = cloudSyncToIndividualConfig.MigrateOwnership;
            _usersPermission = cloudSyncToIndividualConfig.MigrateUsersPermission;
            _groupsPermission = cloudSyncToIndividualConfig.MigrateGroupsPermission;
            _progressBarWorker = cloudSyncToIndividualConfig.ProgressBarWorker;
            _ignoreFilesModifiedOnSF = cloudSyncToIndividualConfig.IgnoreFilesModifiedOnSF;
            _sfUsersAndGroupsInfoProvider = cloudSyncToIndividualConfig.SfUsersAndGroupsInfoProvider;
            _useUpperModifiedDate = cloudSyncToIndividualConfig.UseUpperModifiedDate;
            _useLowerModifiedDate = cloudSyncToIndividualConfig.UseLowerModifiedDate;
            _lowerModifiedDate = cloudSyncToIndividualConfig.LowerModifiedDate;
            _upperModifiedDate = cloudSyncToIndividualConfig.UpperModifiedDate;
            _fileSource = cloudSyncToIndividualConfig.FileSource;
            _migratePersonalFolders = cloudSyncToIndividualConfig.MigratePersonalFolder;
            _migrateSharedFolders = cloudSyncToIndividualConfig.MigrateSharedFolder;
        }

        /// <summary>
        /// Runs one full migration, finishing when the analysis task and both workers have ended.
        /// The queues and cache are reset first, so the method can run again on the same instance.
        /// </summary>
        public async Task MigratePermissions()
        {
            _userToRootFolderUriMap.Clear();
            _folderAnalyseQueue = new ConcurrentQueue<IAccountUser>();
            _folderMigrateQueue = new ConcurrentQueue<TransferInfo>();
            // The full list, excluded users included, is later handed to analysis for matching
            // destination accounts back to source users.
            IEnumerable<IAccountUser> AccountUsers = await _fileSource.GetAllAccountUsersAsync(_cancellationToken);

            if (_migratePersonalFolders)
            {
                var ExcludedUsers = _cloudTransferDetail.ExcludedUsers;

                // Example: three users with one excluded raise the total account count by two and
                // queue two users.
                foreach (var accountUser in AccountUsers)
                {
                    //if user is not part of the excluded list
                    if (!ExcludedUsers.Contains(accountUser.EmailId))
                    {
                        _cloudTransferDetail.IncrementTotalAccounts();
                        _folderAnalyseQueue.Enqueue(accountUser);
                    }
                    else
                    {
                        Logger.WriteInfoLog($"[MigratePermissions]Ignoring user: {accountUser.EmailId} for data migration").Forget();
                    }
                }
            }

            var migrationTasks = new List<Task>();
            // Reset before analysis starts so a flag left true by an earlier run cannot let
            // workers quit while this run is still producing entries.
            IsAnalysisDone = false;
            // Analysis runs alongside the shared-folder lookup below; with personal folders off
            // its queue is empty and it sets the flag at once.
            var analysisTask = Task.Run(async () => await AnalyseAllFoldersWithPermission(AccountUsers));

            if (_migrateSharedFolders)
            {
                var sharedFoldersTransferInfo = new TransferInfo();
                try
                {
                    sharedFoldersTransferInfo.sourceHomeFolder = await _fileSource.GetSharedFolders(cancellationToken: _cancellationToken);
                    // The shared folders travel as one entry whose emailId is only a label for
                    // logs and progress.
                    sharedFoldersTransferInfo.emailId = "-- All shared folders --";
                    sharedFoldersTransferInfo.destMeldaRixFolderUri = await GetDestinationSharedFolders();
                    _folderMigrateQueue.Enqueue(sharedFoldersTransferInfo);
                }
                catch (NotImplementedException)
                {
                    // The run goes on with personal folders only.
                    Logger.WriteFailureLog("Migration of shared folders not supported for the selected source type").Forget();
                }
            }

            // Workers start only after the shared-folders entry, if any, is queued.
            for (short i = 0; i < PERMISSION_MIGRATION_NUMTHREADS; i++)
            {
                migrationTasks.Add(Task.Run(async () => await MigrateAllFoldersWithPermission()));
            }
            // Awaiting the analysis task too makes its completion part of the final wait.
            migrationTasks.Add(analysisTask);
            await Task.WhenAll(migrationTasks.ToArray());
        }

        /// <summary>
        /// Single producer for the migrate queue. A user whose lookup throws or who has no
        /// destination root is logged and never queued. The flag is set only after the loop, so
        /// workers that find both queues empty keep waiting while the last user is analysed.
        /// </summary>
        async Task AnalyseAllFoldersWithPermission(IEnumerable<IAccountUser> accountUsers)
        {
            while (_folderAnalyseQueue.TryDequeue(out var accountUser))
            {
                var userAccountInfo = new TransferInfo();
                try
                {
                    await FillUserAccountInfo(accountUsers, userAccountInfo, accountUser.EmailId, _cancellationToken);
                    if (!await AnalyseFolderWithPermission(userAccountInfo))
                    {
                        continue;
                    }
                    _folderMigrateQueue.Enqueue(userAccountInfo);
                }
                catch (Exception ex)
                {
                    await Logger.WriteFailureLog($"CloudSyncToIndividual::AnalyseAllFoldersWithPermission Failed to analyse user: {accountUser.EmailId} {ex.Message}");
                }
            }
            IsAnalysisDone = true;
        }

        /// <summary>
        /// Fills emailId and sourceHomeFolder for one email. A direct match stores the source
        /// address that equals the destination user's address ignoring case; otherwise a mapped
        /// replacement account is tried, its address is stored, and the home folder still comes
        /// from the source user with exactly this email.
        /// </summary>
        private async Task FillUserAccountInfo(IEnumerable<IAccountUser> accountUsers, TransferInfo userAccountInfo, string EmailId, CancellationToken cancellationToken)
        {
            User sfUser = await _sfUsersAndGroupsInfoProvider.GetMeldaRixUserAsync(EmailId, cancellationToken);
            if (sfUser != null)
            {
                //saving migrate and source user mapping
                var currentUser = accountUsers.FirstOrDefault(x => x.EmailId.Equals(sfUser.Email, StringComparison.CurrentCultureIgnoreCase));
                userAccountInfo.emailId = currentUser?.EmailId;
                userAccountInfo.sourceHomeFolder = await (currentUser?.GetHomeFolderAsync(_cancellationToken));
            }
            else
            {
                //Check if the user has been migrated to new account and try to fetch the details of the new account
                sfUser = await GetAlternateMeldarixUser(EmailId, cancellationToken);

                //saving migrate and source user mapping
                var currentUser = accountUsers.FirstOrDefault(x => x.EmailId == EmailId);
                // Without a replacement account emailId stays null; what follows then throws and
                // is logged by AnalyseAllFoldersWithPermission.
                if (sfUser != null)
                {
                    userAccountInfo.emailId = sfUser.Email;
                    userAccountInfo.sourceHomeFolder = await (currentUser?.GetHomeFolderAsync(_cancellationToken));
                }
            }
        }

        /// <summary>
        /// Returns null when no mapping exists or its NewAccount is empty.
        /// </summary>
        private async Task<User> GetAlternateMeldarixUser(string EmailId, CancellationToken cancellationToken)
        {
            CurrentToNewSfAccount currentToNewSfAccount = _sfUsersAndGroupsInfoProvider.CheckAccountsNotPresentOnMeldarixList(EmailId);
            if (currentToNewSfAccount != null && !string.IsNullOrEmpty(currentToNewSfAccount.NewAccount))
            {
                return await _sfUsersAndGroupsInfoProvider.GetMeldaRixUserAsync(currentToNewSfAccount.NewAccount, cancellationToken);
            }
            return null;
        }

        /// <summary>
        /// Returns the URL of the top folder whose URL contains "allshared", fetched as a folder;
        /// if several match the last wins, and null is returned when none does.
        /// </summary>
        private async Task<Uri> GetDestinationSharedFolders()
        {
            var topFolders = await _meldaRixClient.Users.GetTopFolders().ExecuteAsync(_cancellationToken);
            Uri sharedFoldersUri = null;
            foreach (var item in topFolders.Feed)
            {
                if (item.url.ToString().Contains("allshared"))
                {

                    var sharedFolders = await _meldaRixClient.Items.Get(item.url).ExecuteAsync() as Folder;
                    sharedFoldersUri = sharedFolders.url;
                }
            }
            return sharedFoldersUri;
        }

        /// <summary>
        /// A false return makes the caller skip the user.
        /// </summary>
        async Task<bool> AnalyseFolderWithPermission(TransferInfo userAccountInfo)
        {
            var creatorEmailId = userAccountInfo.emailId;
            var rootFolderUri = await GetRootFolderUri(creatorEmailId);
            if (rootFolderUri == null)
            {
                Logger.WriteFailureLog($"CloudSyncToIndividual::AnalyseFolderWithPermission No destination SF account found for user: {userAccountInfo.emailId}").Forget();
                return false;
            }
            userAccountInfo.destMeldaRixFolderUri = rootFolderUri;
            return true;
        }

        /// <summary>
        /// Keeps polling while users await analysis, analysis is unfinished, or entries remain; an
        /// empty dequeue blocks the thread for a second before re-checking. When both workers race
        /// for the last entry, the loser just sleeps and checks again.
        /// </summary>
        async Task MigrateAllFoldersWithPermission()
        {
            while (!_folderAnalyseQueue.IsEmpty || !IsAnalysisDone || !_folderMigrateQueue.IsEmpty)
            {
                if (_folderMigrateQueue.TryDequeue(out var transferInfo))
                {
                    // A user whose sync throws is logged and skipped, so the worker goes on with
                    // the rest.
                    try
                    {
                        await MigrateFolderWithPermission(transferInfo, _meldaRixClient);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        await Logger.WriteFailureLog($"CloudSyncToIndividual::MigrateAllFoldersWithPermission Failed to migrate user: {transferInfo.emailId} {ex.Message}");
                    }
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Syncs one entry with the home folder as the only source and the entry's destination
        /// folder as the target. Progress named after the folder's creator goes out as InProgress
        /// at 0, then Complete; if the sync throws, Complete is never sent.
        /// </summary>
        private async Task MigrateFolderWithPermission(TransferInfo transferInfo, IMeldaRixClient apiClient)
        {
            List<ISourceFolder> sourceFolders = new List<ISourceFolder>();
            ISourceFolder sourceHomeFolder = transferInfo.sourceHomeFolder;
            string creatorId = sourceHomeFolder.Creator;
            sourceFolders.Add(sourceHomeFolder);

            ProgressValue progress = new ProgressValue { Name = creatorId, EmailId = transferInfo.emailId, Maximum = 1 };

            SyncConfig syncConfig = new SyncConfig()
            {
                SourceFolderList = sourceFolders,
                MeldaRixRoot = transferInfo.destMeldaRixFolderUri,
                CreateSourceFolderOnSF = false,
                IgnoreFilesModifiedOnSF = _ignoreFilesModifiedOnSF,
                UseLowerModifiedDate = _useLowerModifiedDate,
                LowerModifiedDate = _lowerModifiedDate,
                UpperModifiedDate = _upperModifiedDate,
                UseUpperModifiedDate = _useUpperModifiedDate,
                MigrateMetadata = _migrateMetaData
            };

            MeldaRixSync meldaRixSync = new MeldaRixSync(MeldaRixSync.ToolType.Cloud, apiClient, syncConfig,
                _cancellationToken, null, _cloudTransferDetail, _progressBarWorker, false, transferInfo.emailId, null);

            progress.Progress = 0;
            progress.FileState = ProgressValue.State.InProgress;
            ReportProgress(progress);

            await meldaRixSync.SyncDataFromCloudSource(true, true, true);
            progress.FileState = ProgressValue.State.Complete;
            ReportProgress(progress);
        }

        internal void ReportProgress(ProgressValue progress)
        {
            _progressBarWorker?.Report(progress);
        }

        /// <summary>
        /// A null root is cached too, so an address with no destination account is queried once per
        /// run.
        /// </summary>
        async Task<Uri> GetRootFolderUri(string meldaRixEmailId)
        {
            if (!_userToRootFolderUriMap.TryGetValue(meldaRixEmailId, out var userRootFolderUri))
            {
                userRootFolderUri = await GetOwnerRootFolderUri(meldaRixEmailId);
                _userToRootFolderUriMap.Add(meldaRixEmailId, userRootFolderUri);
            }
            return userRootFolderUri;
        }

        async Task<Uri> GetOwnerRootFolderUri(string ownerEmailId)
        {
            // This lookup ignores the migration's cancellation token.
            var user = await _sfUsersAndGroupsInfoProvider.GetMeldaRixUserAsync(ownerEmailId, CancellationToken.None);
            if (user == null)
            {
                return null;
            }

            // The user's own personal folder among the user's top folders.
            var topFolders = await _meldaRixClient.Users.GetTopFolders(user.url).ExecuteAsync();
            // Null when no folder is marked as a home folder.
            return topFolders.Feed.WhereType<Folder>().FirstOrDefault(f => f.Info?.IsAHomeFolder == true)?.url;
        }

        /// <summary>
        /// Hand-off from analysis to the workers.
        /// </summary>
        class TransferInfo
        {
            public string emailId;
            public ISourceFolder sourceHomeFolder;
            public Uri destMeldaRixFolderUri;
        }

    }
}
