/*
 * Migrates source folders, with their permissions, into the destination folder of each root
 * folder's owner, using a three-stage pipeline. One task walks every source tree depth first and
 * queues each folder for analysis. A single analysis task then resolves the owner's destination,
 * collects permissions, finds or creates the matching cloud folder and queues the result. Two
 * workers apply permissions and sync each queued folder. Each stage stops once the earlier stage
 * has ended and its own queue is empty: the end of enumeration is shown by the enumeration task,
 * and the end of analysis by IsAnalysisDone.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Helpers;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
    public partial class SyncToIndividuals
    {
        /// <summary>
        /// A folder waiting for analysis, together with the top-level source folder it was found
        /// under. The owner of that top-level folder decides the destination account.
        /// </summary>
        private class FolderAnalysisInfo
        {
            public ISourceFolder RootFolder { get; set; }

            public ISourceFolder SourceFolder { get; set; }
        }

        private class TransferInfo
        {
            public string EmailId { get; set; }

            public ISourceFolder SourceHomeFolder { get; set; }

            public Uri DestMeldaRixUri { get; set; }
        }

        /// <summary>
        /// An analysed folder ready for migration; its permission data already holds the
        /// destination cloud folder URI.
        /// </summary>
        private class FolderMigrationInfo
        {
            public ISourceFolder RootFolder { get; set; }

            public FolderPermissionInfo SourceFolderPermissionInfo { get; set; }
        }

        /// <summary>
        /// Filled by the enumeration task and drained only by the analysis task.
        /// </summary>
        private ConcurrentQueue<FolderAnalysisInfo> _folderAnalyseQueue;
        /// <summary>
        /// Filled by the analysis task and drained by the migration workers. Both queues are
        /// recreated at the start of each run.
        /// </summary>
        private ConcurrentQueue<FolderMigrationInfo> _folderMigrateQueue;
        /// <summary>
        /// The enumeration task of the current run; analysis goes on until it has ended and the
        /// analysis queue is empty.
        /// </summary>
        private Task _folderEnumeration;
        private IMeldaRixClient _meldaRixClient;
        private bool _migrateMetaData;
        private bool _provisionUsers;
        private bool _createRootFolder;
        private string _rootFolderName;
        private TransferDetail _transferDetail;
        private IProgress<ProgressValue> _progressBarWorker;
        private bool _ownership;
        private bool _usersPermission;
        private bool _groupsPermission;
        private bool _ignoreFilesModifiedOnSF;
        private IEnumerable<ISourceFolder> _sourceFoldersList;
        private SfUsersAndGroupsInfoProvider _sfUsersAndGroupsInfoProvider;
        /// <summary>
        /// Caches each owner's destination URI, including null for owners with no destination, so
        /// each email is looked up once per run. It is a plain Dictionary, used only by the
        /// analysis task.
        /// </summary>
        private Dictionary<string, Uri> _userToRootFolderUriMap = new Dictionary<string, Uri>();
        /// <summary>
        /// Number of migration workers started in each run.
        /// </summary>
        private readonly int PERMISSION_MIGRATION_NUMTHREADS = 2;
        /// <summary>
        /// Password given to accounts created when owners are provisioned.
        /// </summary>
        private readonly string NEW_USERS_PASSWORD = "<new-users-password>";
        private bool _useUpperModifiedDate;
        private bool _useLowerModifiedDate;
        private DateTime _lowerModifiedDate;
        private DateTime _upperModifiedDate;
        private CancellationToken _cancellationToken;

        /// <summary>
        /// 1 once analysis has finished and 0 otherwise. It is accessed through Interlocked because
        /// the analysis task sets it while the migration workers poll it.
        /// </summary>
        private int _intForIsAnalysisDoneBool = 0;
        private bool IsAnalysisDone
        {
            // A compare-exchange that never changes the field acts as an atomic read.
            get { return Interlocked.CompareExchange(ref this._intForIsAnalysisDoneBool, 0, 0) != 0; }
            set { Interlocked.Exchange(ref this._intForIsAnalysisDoneBool, (value == true ? 1 : 0)); }
        }

        /// <summary>
        /// Copies every setting out of the config; the config object itself is not kept.
        /// </summary>
        public SyncToIndividuals(SyncToIndividualConfig syncToIndividualConfig)
        {
            this._cancellationToken = syncToIndividualConfig.CancellationToken;
            this._meldaRixClient = syncToIndividualConfig.MeldaRixClient;
            this._createRootFolder = syncToIndividualConfig.CreateRootFolderForPermissionMigration;
            this._rootFolderName = syncToIndividualConfig.RootFolderNameForPermissionMigration;
            this._migrateMetaData = syncToIndividualConfig.MigrateMetaData;
            this._provisionUsers = syncToIndividualConfig.ProvisionUsers;
            this._transferDetail = syncToIndividualConfig.TransferDetail;
            this._ownership = syncToIndividualConfig.MigrateOwnership;
            this._usersPermission = syncToIndividualConfig.MigrateUsersPermission;
            this._groupsPermission = syncToIndividualConfig.MigrateGroupsPermission;
            this._progressBarWorker = syncToIndividualConfig.ProgressBarWorker;
            this._ignoreFilesModifiedOnSF = syncToIndividualConfig.IgnoreFilesModifiedOnSF;
            this._sourceFoldersList = syncToIndividualConfig.SourceFolderList;
            this._sfUsersAndGroupsInfoProvider = syncToIndividualConfig.SfUsersAndGroupsInfoProvider;
            this._useUpperModifiedDate = syncToIndividualConfig.UseUpperModifiedDate;
            this._useLowerModifiedDate = syncToIndividualConfig.UseLowerModifiedDate;
            this._lowerModifiedDate = syncToIndividualConfig.LowerModifiedDate;
            this._upperModifiedDate = syncToIndividualConfig.UpperModifiedDate;
        }

        /// <summary>
        /// Resets the per-run state and starts all stages at once. The workers poll their queues,
        /// so they may start before anything has been queued. The returned task completes when
        /// every stage has ended, and an exception from any stage surfaces through Task.WhenAll.
        /// </summary>
        public async Task MigratePermissions()
        {
            _userToRootFolderUriMap.Clear();
            _folderAnalyseQueue = new ConcurrentQueue<FolderAnalysisInfo>();
            _folderMigrateQueue = new ConcurrentQueue<FolderMigrationInfo>();
            Task analyzeFolderEnqueue = Task.Run(async () =>
            {
                foreach (ISourceFolder rootFolder in _sourceFoldersList)
                {
                    FolderAnalysisInfo folderAnalysisInfo = new FolderAnalysisInfo
                    {
                        RootFolder = rootFolder,
                        SourceFolder = rootFolder
                    };

                    // Each folder is queued before its subfolders, so the single analysis task
                    // handles a parent before its children.
                    _folderAnalyseQueue.Enqueue(folderAnalysisInfo);

                    await EnumerateDirectories(folderAnalysisInfo);
                }
            });
            // This must be assigned before the analysis task starts, because that task's loop
            // reads _folderEnumeration to detect the end of enumeration.
            _folderEnumeration = analyzeFolderEnqueue;
            Task analyseFolderDequeue = null;
            List<Task> tasks = new List<Task>();

            // This is reset before the workers start. A true value left over from an earlier run
            // would otherwise let them exit at once.
            IsAnalysisDone = false;
            analyseFolderDequeue = Task.Run(async () =>
            {
                await AnalyseAllFoldersWithPermission();
            });

            for (short i = 0; i < PERMISSION_MIGRATION_NUMTHREADS; i++)
            {
                tasks.Add(Task.Run(async () =>
                {
                    await MigrateAllFoldersWithPermission();
                }));
            }

            tasks.Add(analyseFolderDequeue);
            tasks.Add(analyzeFolderEnqueue);

            await Task.WhenAll(tasks.ToArray());
        }

        /// <summary>
        /// Depth-first walk: each child is queued and its whole subtree is walked before the next
        /// sibling. A folder whose children cannot be listed because of an access, missing-folder
        /// or I/O error is treated as a leaf. Cancellation is checked on entry to each folder and
        /// throws.
        /// </summary>
        private async Task EnumerateDirectories(FolderAnalysisInfo folderAnalysisInfo)
        {

            _cancellationToken.ThrowIfCancellationRequested();

            ISourceFolder sourceDir = folderAnalysisInfo.SourceFolder;

            IEnumerable<ISourceFolder> subFolders = null;
            try
            {
                subFolders = await sourceDir.GetChildFoldersAsync(_cancellationToken);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (IOException)
            {
            }

            if (subFolders == null || subFolders.Count() == 0)
            {
                return;
            }

            foreach (ISourceFolder subFolder in subFolders)
            {
                FolderAnalysisInfo subFolderAnalysisInfo = new FolderAnalysisInfo
                {
                    RootFolder = folderAnalysisInfo.RootFolder,
                    SourceFolder = subFolder
                };
                _folderAnalyseQueue.Enqueue(subFolderAnalysisInfo);
                await EnumerateDirectories(subFolderAnalysisInfo);
            }
        }

        /// <summary>
        /// Takes folders off the analysis queue while the enumeration fills it. Each folder is
        /// mapped to its cloud folder under the personal folder of its root folder's owner, which
        /// creates the cloud folders that are missing, and its user and group permissions are
        /// looked up; then it is queued for migration. A folder that fails is logged and skipped.
        /// </summary>
        private async Task AnalyseAllFoldersWithPermission()
        {
            try
            {
                // A faulted or cancelled enumeration also counts as completed, so analysis then
                // drains what was queued and stops.
                while (!_folderEnumeration.IsCompleted || !_folderAnalyseQueue.IsEmpty)
                {
                    if (!_folderAnalyseQueue.TryDequeue(out FolderAnalysisInfo folderAnalysisInfo))
                    {
                        // On cancellation Delay throws and leaves the loop, and the finally block
                        // still marks analysis as done.
                        await Task.Delay(100, _cancellationToken);
                        continue;
                    }
                    try
                    {
                        await AnalyseFolderWithPermission(folderAnalysisInfo);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        // Only failures other than cancellation are caught here; cancellation
                        // propagates and ends analysis.
                        await Logger.WriteFailureLog($"SyncToIndividuals::AnalyseAllFoldersWithPermission Failed to analyse folder: {folderAnalysisInfo.SourceFolder.DisplayName} {ex.Message}");
                    }
                }
            }
            finally
            {
                // This runs even when the loop exits by exception, so the migration workers are
                // not left polling forever.
                IsAnalysisDone = true;
            }
        }

        /// <summary>
        /// The owner always comes from the root folder, not from the folder being analysed, so a
        /// whole tree goes to one account. A folder without a destination is logged and dropped,
        /// and never reaches the migration queue. Permissions are read only for the enabled kinds.
        /// The cloud folder is then found or created, and whether it was created is recorded for
        /// the permission step.
        /// </summary>
        private async Task AnalyseFolderWithPermission(FolderAnalysisInfo folderAnalysisInfo)
        {
            ISourceFolder sourceFolder = folderAnalysisInfo.SourceFolder;
            UserPermissionInfo owner = await folderAnalysisInfo.RootFolder.GetOwnerPermissionInfoAsync(_cancellationToken);
            // An owner with no email skips the lookup. A null result is cached, so later folders
            // of the same owner fail without another account lookup.
            Uri ownerRootFolderUri = string.IsNullOrEmpty(owner?.EmailId) ? null : await GetRootFolderUri(owner.EmailId);
            if (ownerRootFolderUri == null)
            {
                await Logger.WriteFailureLog($"SyncToIndividuals::AnalyseFolderWithPermission No destination MeldaRix account found for owner: {owner?.EmailId} of folder: {sourceFolder.DisplayName}");
                return;
            }

            FolderPermissionInfo folderPermissionInfo = new FolderPermissionInfo { SourceFolder = sourceFolder };
            PermissionMigrationHelper.FillSourcePermissionInfo(folderPermissionInfo,
                                                                otherUsersPermissionInfoList: _usersPermission ? await sourceFolder.GetOtherUsersPermissionInfoAsync(_cancellationToken) : null,
                                                                groupsPermissionInfoList: _groupsPermission ? await sourceFolder.GetGroupsPermissionInfoAsync(_cancellationToken) : null);
            await PermissionMigrationHelper.FillMeldaRixPermissionInfo(folderPermissionInfo, false, _usersPermission, _groupsPermission, _cancellationToken);

            // For example, with root C:\share, folder C:\share\a\b maps to share/a/b under the
            // owner's destination, and the root itself maps to share.
            Tuple<Uri, bool> meldaRixFolder = await GetMeldaRixRelativeFolderUri(folderAnalysisInfo.RootFolder.FullName, ownerRootFolderUri, sourceFolder.FullName);
            folderPermissionInfo.MeldaRixFolderUri = meldaRixFolder.Item1;
            folderPermissionInfo.NewlyCreatedFolder = meldaRixFolder.Item2;
            _folderMigrateQueue.Enqueue(new FolderMigrationInfo { RootFolder = folderAnalysisInfo.RootFolder, SourceFolderPermissionInfo = folderPermissionInfo });
        }

        /// <summary>
        /// One of the migration workers: it takes analysed folders until analysis is done and the
        /// migration queue is empty.
        /// </summary>
        private async Task MigrateAllFoldersWithPermission()
        {
            // A worker stops only when analysis is done and the queue is empty, so folders queued
            // at the last moment are still migrated. The one-second wait is cancellable, and a
            // cancelled wait throws out of the worker.
            while (!IsAnalysisDone || !_folderMigrateQueue.IsEmpty)
            {
                if (_folderMigrateQueue.TryDequeue(out FolderMigrationInfo folderMigrationInfo))
                {
                    // A folder whose migration throws is logged and skipped, so the worker goes on
                    // with the rest.
                    try
                    {
                        await MigrateFolderWithPermission(folderMigrationInfo.SourceFolderPermissionInfo, _meldaRixClient);
                    }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        await Logger.WriteFailureLog($"SyncToIndividuals::MigrateAllFoldersWithPermission Failed to migrate folder: {folderMigrationInfo.SourceFolderPermissionInfo.SourceFolder.DisplayName} {ex.Message}");
                    }
                }
                else
                {
                    await Task.Delay(1000, _cancellationToken);
                }
            }
        }

        /// <summary>
        /// Permissions are applied to the cloud folder before its contents are synced, and only
        /// when user or group migration is enabled. A new MeldaRixSync is built for each folder and
        /// shares the client, the transfer details and the progress reporter with the other worker.
        /// </summary>
        private async Task MigrateFolderWithPermission(FolderPermissionInfo folderPermissionInfo, IMeldaRixClient apiClient)
        {
            if (_usersPermission || _groupsPermission)
                await ApplyPermissionsOnSfFolder(folderPermissionInfo, apiClient);

            List<ISourceFolder> list = new List<ISourceFolder>();
            list.Add(folderPermissionInfo.SourceFolder);
            // CreateSourceFolderOnSF is false because MeldaRixFolderUri already points at the
            // matching cloud folder.
            SyncConfig syncConfig = new SyncConfig
            {
                SourceFolderList = list,
                MeldaRixRoot = folderPermissionInfo.MeldaRixFolderUri,
                CreateSourceFolderOnSF = false,
                IgnoreFilesModifiedOnSF = _ignoreFilesModifiedOnSF,
                UseLowerModifiedDate = _useLowerModifiedDate,
                LowerModifiedDate = this._lowerModifiedDate,
                UpperModifiedDate = _upperModifiedDate,
                UseUpperModifiedDate = _useUpperModifiedDate,
                MigrateMetadata = this._migrateMetaData
            };

            MeldaRixSync sync = new MeldaRixSync(MeldaRixSync.ToolType.OnPrem, apiClient, syncConfig, _cancellationToken, _transferDetail, null, _progressBarWorker, false, "", null);
            await sync.SyncDataAndPermissionsToUserPersonalFolder(false, false, false);
        }

        /// <summary>
        /// The cache key is the exact email string, so addresses that differ only in case are
        /// looked up separately.
        /// </summary>
        private async Task<Uri> GetRootFolderUri(string meldaRixEmailId)
        {
            if (!_userToRootFolderUriMap.TryGetValue(meldaRixEmailId, out Uri meldaRixUri))
            {
                meldaRixUri = await GetOwnerRootFolderUri(meldaRixEmailId);
                // Add would throw on a duplicate key; none arises because the single analysis task
                // makes its calls one after another.
                _userToRootFolderUriMap.Add(meldaRixEmailId, meldaRixUri);
            }
            return meldaRixUri;
        }

        /// <summary>
        /// The owner's personal folder, or the folder named _rootFolderName inside it (created when
        /// missing) when a root folder is to be created. An owner with no account is provisioned
        /// when _provisionUsers is set; otherwise, and for an owner without a personal folder, the
        /// result is null.
        /// </summary>
        private async Task<Uri> GetOwnerRootFolderUri(string ownerEmailId)
        {
            User owner = await _sfUsersAndGroupsInfoProvider.GetMeldaRixUserAsync(ownerEmailId, _cancellationToken);
            if (owner == null && _provisionUsers)
            {
                AccountUser newUser = new AccountUser
                {
                    Email = ownerEmailId,
                    Roles = AdminNormalUserRoles.NormalUserRoles,
                    Password = NEW_USERS_PASSWORD
                };
                // The new account is then treated like a looked-up one, so its personal folder is
                // searched for straight away.
                owner = await _meldaRixClient.Users.CreateAccountUser(newUser, false, true, false, false, true).ExecuteAsync(_cancellationToken);
                Logger.WriteInfoLog($"SyncToIndividuals::GetOwnerRootFolderUri Provisioned user: {ownerEmailId}").Forget();
            }
            if (owner == null)
            {
                return null;
            }

            Folder personalFolder = (await _meldaRixClient.Users.GetTopFolders(owner.url).ExecuteAsync(_cancellationToken)).Feed
                .WhereType<Folder>()
                .FirstOrDefault(f => f.Info?.IsAHomeFolder == true);
            if (personalFolder == null || !_createRootFolder)
            {
                return personalFolder?.url;
            }

            Folder rootFolder = (await _meldaRixClient.Items.GetChildren(personalFolder.url).ExecuteAsync(_cancellationToken)).Feed
                .WhereType<Folder>()
                .FirstOrDefault(IsRootFolderNameMatch);
            if (rootFolder == null)
            {
                rootFolder = await _meldaRixClient.Items.CreateFolder(personalFolder.url, new Folder { Name = SfItemNameConversionHelper.ConvertToSfItemName(_rootFolderName) }).ExecuteAsync(_cancellationToken);
            }
            return rootFolder.url;
        }

        private async Task<Tuple<Uri, bool>> GetMeldaRixRelativeFolderUri(string sourceBaseFolder, Uri meldaRixBaseFolderUri, string sourceFolder)
        {
            sourceBaseFolder = LongFilePathHelper.RemoveLongFilePathPrefix(sourceBaseFolder);
            sourceFolder = LongFilePathHelper.RemoveLongFilePathPrefix(sourceFolder);

            Uri sourceBaseFolderUri = new Uri(sourceBaseFolder);
            string relUriLocalPath = Uri.UnescapeDataString(sourceBaseFolderUri.MakeRelativeUri(new Uri(sourceFolder)).ToString());

            List<string> heirarchySubFolders = new List<string>();
            // When the folder is the base itself, the relative path is empty, so the base's last
            // segment is used to keep the same layout.
            if (String.IsNullOrWhiteSpace(relUriLocalPath))
                heirarchySubFolders.Add(sourceBaseFolderUri.ToString().Substring(sourceBaseFolderUri.ToString().LastIndexOf('/') + 1));
            else
                heirarchySubFolders = relUriLocalPath.Split('/').ToList();

            return await GetMeldaRixRelativeFolderUri(meldaRixBaseFolderUri, heirarchySubFolders.ToArray(), sourceFolder);
        }

        /// <summary>
        /// Walks the hierarchy one level per call, descending into the child whose converted name
        /// matches without regard to case. At the first missing level, that level and every level
        /// below it are created, and the result is flagged as new. For example, for share/a/b where
        /// share exists but a does not, a and b are created under share. SingleOrDefault throws if
        /// two children match.
        /// </summary>
        private async Task<Tuple<Uri, bool>> GetMeldaRixRelativeFolderUri(Uri meldaRixBaseFolderUri, string[] heirarchySubFolders, string sourceFolder)
        {
            Folder folder = this._meldaRixClient.Items.GetChildren(meldaRixBaseFolderUri, false, default(ItemOrderingMode)).Execute(default(System.Threading.CancellationToken)).Feed.WhereType<Folder>().SingleOrDefault(c => c.Name.Equals(SfItemNameConversionHelper.ConvertToSfItemName(heirarchySubFolders[0]), StringComparison.CurrentCultureIgnoreCase));

            if (folder != null)
            {
                if (1 < heirarchySubFolders.Length)
                {
                    return await GetMeldaRixRelativeFolderUri(folder.url, heirarchySubFolders.Skip(1).ToArray(), sourceFolder);
                }
                else
                {
                    return new Tuple<Uri, bool>(folder.url, false);
                }
            }
            else
            {
                return new Tuple<Uri, bool>(await CreateSFFoldersAsync(meldaRixBaseFolderUri, heirarchySubFolders, sourceFolder), true);
            }
        }

        /// <summary>
        /// Creates each name as a child of the previous one and returns the URI of the deepest
        /// folder. With metadata migration on, every created level receives the metadata of
        /// sourceFolder, which is the deepest source folder.
        /// </summary>
        private async Task<Uri> CreateSFFoldersAsync(Uri uri, string[] folderArr, string sourceFolder)
        {
            bool migrateMetadata = this._migrateMetaData;

            foreach (string entry in folderArr)
            {
                Folder requestForNewFolder = new Folder
                {
                    Name = SfItemNameConversionHelper.ConvertToSfItemName(entry)
                };
                Folder resultForCreateFolder = await this._meldaRixClient.Items.CreateFolder(uri, requestForNewFolder, false, false).ExecuteAsync(_cancellationToken);
                if (migrateMetadata)
                {
                    await MeldaRixItemMetadataHelper.SendMetadataToMeldarixAsync(_meldaRixClient, sourceFolder, resultForCreateFolder.url, true, _cancellationToken);
                }
                uri = resultForCreateFolder.url;
            }
            return uri;
        }

        /// <summary>
        /// Passes the user and group switches, together with the newly-created flag from analysis,
        /// to PermissionMigrationHelper for the folder's cloud URI.
        /// </summary>
        private async Task ApplyPermissionsOnSfFolder(FolderPermissionInfo folderPermissionInfo, IMeldaRixClient apiClient)
        {
            await PermissionMigrationHelper.ApplyPermissionsAsync(folderPermissionInfo.NewlyCreatedFolder,
                                                             false,
                                                             _usersPermission,
                                                             _groupsPermission,
                                                             apiClient,
                                                             folderPermissionInfo,
                                                             folderPermissionInfo.MeldaRixFolderUri,
                                                             _cancellationToken);
        }

        /// <summary>
        /// Compares without regard to case under the current culture, like the per-level match used
        /// when walking the hierarchy.
        /// </summary>
        private bool IsRootFolderNameMatch(Folder c)
        {
            return c.Name.Equals(SfItemNameConversionHelper.ConvertToSfItemName(_rootFolderName), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
