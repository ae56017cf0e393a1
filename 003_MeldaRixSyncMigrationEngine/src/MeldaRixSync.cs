/*
 * Copies a set of source folder trees into MeldaRix through four TPL Dataflow stages:
 * existing-folder diffing, new-folder creation, file upload and post-upload hash validation. Root
 * folders enter either the existing-folder queue or the new-folder queue. Diff handlers feed new
 * files, existing subfolders and new subfolders back into the queues, while new-folder handlers
 * create the folder and queue everything beneath it. Interlocked counters of in-flight folder
 * items, together with queue counts, decide when the folder buffers may be completed. Sync awaits
 * the stages strictly in that order, so uploads are closed only once no folder handler can add
 * more.
 */
using MeldaRix.Sync.MigrationEngine.Cache;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine.Exceptions;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Helpers;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace MeldaRix.Sync.MigrationEngine
{
    public class MeldaRixSync
    {
        /// <summary>
        /// Only OnPrem creates ProgressValue objects and updates TransferDetail totals, so progress
        /// stays null for Cloud runs and each progress access sits behind an OnPrem check.
        /// </summary>
        public enum ToolType
        {
            OnPrem,
            Cloud
        }

        private ToolType _migrationType;
        private IMeldaRixClient _api;
        private readonly MeldaRixDiff _differ;
        private MeldaRixUploader _uploader;
        /// <summary>
        /// This instance's own cache, so a later instance cannot replace it.
        /// </summary>
        private IFileCache _cache;
        /// <summary>
        /// True skips AddPeopleToFolder everywhere; each public entry point sets it before Sync,
        /// and only the data-only entry leaves the three permission flags untouched.
        /// </summary>
        private bool _migrateDataOnly = true;
        private IProgress<ProgressValue> _progressBarWorker;
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Optional; supplies the extension ignore list and the inaccessible-file list, and
        /// receives upload and failure totals.
        /// </summary>
        private TransferDetail _transferDetail;
        /// <summary>
        /// Receives the owner email for failed folders, files and validations through
        /// AddToFailedAccountsList.
        /// </summary>
        private CloudTransferDetail _cloudTransferDetail;
        /// <summary>
        /// Empty by default; while empty, failures are only logged and no account is recorded as
        /// failed.
        /// </summary>
        private string _ownerEmailId;
        private readonly bool _foldersOnly;
        /// <summary>
        /// Selects which permission kinds AddPeopleToFolder reads from the source and applies;
        /// ignored while _migrateDataOnly is true.
        /// </summary>
        private bool _applyOwnerPermissions;
        private bool _applyUsersPermissions;
        private bool _applyGroupsPermissions;
        private SyncConfig _syncConfig;
        /// <summary>
        /// Set only by SyncDataToUserPersonalFolder; it stops ExistingFolderHandler from queuing
        /// the subfolders a diff reports and silences Sync's progress log lines. Roots missing
        /// remotely still go to the new-folder queue, which creates their whole subtree.
        /// </summary>
        private bool _filesDiffOnly;

        /// <summary>
        /// Each buffer and action pair forms one stage; the buffers are bounded, so awaited
        /// SendAsync calls wait for room and hold producers to the pace of the consumers.
        /// </summary>
        private BufferBlock<NewFileDifference> _fileUploadBuffer;
        private BufferBlock<ExistingFolderDifference> _existingFolderBuffer;
        private BufferBlock<NewFolderDifference> _newFolderBuffer;
        private ActionBlock<NewFileDifference> _fileUploadAction;
        /// <summary>
        /// Fed directly by FileUploadHandler rather than through a buffer; its completion is
        /// chained to the upload action in SetupQueues.
        /// </summary>
        private ActionBlock<SfFileSyncResult> _fileValidationAction;
        private ActionBlock<ExistingFolderDifference> _existingFolderAction;
        private ActionBlock<NewFolderDifference> _newFolderAction;
        /// <summary>
        /// Counts existing-folder items that have been queued or are being sent but whose handler
        /// has not yet reached its finally; whoever queues an item increments it and
        /// HandleExistingFolder decrements it.
        /// </summary>
        private long _existingFoldersCount;
        /// <summary>
        /// Interlocked.Read gives an atomic 64-bit read, even where a plain long read could tear.
        /// </summary>
        private long ExistingFoldersCount => Interlocked.Read(ref _existingFoldersCount);
        private long _newFoldersCount;
        private long NewFoldersCount => Interlocked.Read(ref _newFoldersCount);
        private long _pendingFileUploads;
        private long PendingFileUploads => Interlocked.Read(ref _pendingFileUploads);
        /// <summary>
        /// False while Sync is still sending roots. Until it turns true, a handler that sees zero
        /// pending work must not complete a buffer, because more roots may follow and a counter can
        /// briefly read zero or below while a root is sent before being counted.
        /// </summary>
        private bool _havePutRootFoldersIntoQueue;

        /// <summary>
        /// Only stores configuration and builds the pipeline; no work starts until one of the Sync
        /// entry points is called.
        /// </summary>
        public MeldaRixSync(
            ToolType migrationType,
            IMeldaRixClient api,
            SyncConfig syncConfig,
            CancellationToken cancellationToken,
            TransferDetail transferDetail = null,
            CloudTransferDetail cloudTransferDetail = null,
            IProgress<ProgressValue> progressBarWorker = null,
            bool foldersOnly = false,
            string ownerEmailId = "",
            UploaderConfiguration uploaderConfiguration = null)
        {
            _migrationType = migrationType;
            _api = api;
            _cancellationToken = cancellationToken;
            _transferDetail = transferDetail;
            _progressBarWorker = progressBarWorker;
            _foldersOnly = foldersOnly;
            _syncConfig = syncConfig;
            _cloudTransferDetail = cloudTransferDetail;
            _ownerEmailId = ownerEmailId;
            _uploader = new MeldaRixUploader(api, _transferDetail, uploaderConfiguration);

            // Picks the cache from whether the first source folder's display name is a network
            // share; SourceFolderList must not be empty, since First() throws
            // InvalidOperationException on an empty sequence.
            _cache = new TieredFileCache(MappedDriveHelper.IsPathNetworkShare(_syncConfig.SourceFolderList.First().DisplayName));
            // The differ receives the modified-date window; folders created without diffing get
            // the same window from ShouldUploadNewFile.
            _differ = new MeldaRixDiff(api, _cache, cancellationToken, new MeldaRixDiffConfig
            {
                IgnoreFilesModifiedOnSF = syncConfig.IgnoreFilesModifiedOnSF,
                LowerModifiedDate = syncConfig.LowerModifiedDate,
                UpperModifiedDate = syncConfig.UpperModifiedDate,
                UseLowerModifiedDate = syncConfig.UseLowerModifiedDate,
                UseUpperModifiedDate = syncConfig.UseUpperModifiedDate
            });

            // Blocks must exist before Sync runs. Completed dataflow blocks decline further
            // messages, so they serve one sync run per instance.
            SetupQueues();
        }

        /// <summary>
        /// Diffs the full tree, queuing both existing and new subfolders, and applies the chosen
        /// permissions to the folders it creates or finds.
        /// </summary>
        public async Task SyncDataAndPermissionsToSharedFolder(bool applyOwnerPermissions, bool applyUsersPermissions, bool applyGroupsPermissions)
        {
            _migrateDataOnly = false;
            _applyOwnerPermissions = applyOwnerPermissions;
            _applyGroupsPermissions = applyGroupsPermissions;
            _applyUsersPermissions = applyUsersPermissions;

            await Sync();
        }

        /// <summary>
        /// Like the shared-folder entry but with _filesDiffOnly set: inside an existing root only
        /// new files are queued, subfolders found by the diff are ignored, and Sync logs less.
        /// </summary>
        public async Task SyncDataAndPermissionsToUserPersonalFolder(bool applyOwnerPermissions, bool applyUsersPermissions, bool applyGroupsPermissions)
        {
            _filesDiffOnly = true;
            _migrateDataOnly = false;
            _applyOwnerPermissions = applyOwnerPermissions;
            _applyGroupsPermissions = applyGroupsPermissions;
            _applyUsersPermissions = applyUsersPermissions;

            await Sync();
        }

        /// <summary>
        /// Leaves the permission flags as they were; with _migrateDataOnly true they are never
        /// read.
        /// </summary>
        public async Task SyncDataToCurrentUserFolder()
        {
            _migrateDataOnly = true;
            await Sync();
        }

        /// <summary>
        /// Sets exactly the same flags as SyncDataAndPermissionsToSharedFolder; only the
        /// _migrationType chosen in the constructor changes progress handling.
        /// </summary>
        public async Task SyncDataFromCloudSource(bool applyOwnerPermissions, bool applyUsersPermissions, bool applyGroupsPermissions)
        {
            _migrateDataOnly = false;
            _applyOwnerPermissions = applyOwnerPermissions;
            _applyGroupsPermissions = applyGroupsPermissions;
            _applyUsersPermissions = applyUsersPermissions;

            await Sync();
        }

        /// <summary>
        /// The existing-folder, new-folder and upload stages are each a bounded buffer linked to an
        /// action with PropagateCompletion, so completing a buffer completes its action once the
        /// queued items drain; parallelism and capacity come from MeldaRixSyncConfig.
        /// </summary>
        private void SetupQueues()
        {
            _existingFolderBuffer = new BufferBlock<ExistingFolderDifference>(new DataflowBlockOptions
            {
                CancellationToken = _cancellationToken,
                BoundedCapacity = MeldaRixSyncConfig.BoundCapacityExistingFolder
            });

            // Existing-folder handlers both consume from this stage and send into it, which is why
            // their sends back into it are not awaited.
            _existingFolderAction = new ActionBlock<ExistingFolderDifference>(async (folder) =>
            {
                await HandleExistingFolder(folder.SourceFolder, folder.MeldaRixFolder).ConfigureAwait(false);
            }, new ExecutionDataflowBlockOptions
            {
                CancellationToken = _cancellationToken,
                MaxDegreeOfParallelism = MeldaRixSyncConfig.DegreeOfParallelismExistingFolder,
                BoundedCapacity = MeldaRixSyncConfig.BoundCapacityExistingFolder
            });

            _existingFolderBuffer.LinkTo(_existingFolderAction, new DataflowLinkOptions { PropagateCompletion = true });

            _newFolderBuffer = new BufferBlock<NewFolderDifference>(new DataflowBlockOptions
            {
                CancellationToken = _cancellationToken,
                BoundedCapacity = MeldaRixSyncConfig.BoundCapacityNewFolder
            });

            _newFolderAction = new ActionBlock<NewFolderDifference>(
                HandleNewFolder,
                new ExecutionDataflowBlockOptions
                {
                    CancellationToken = _cancellationToken,
                    MaxDegreeOfParallelism = MeldaRixSyncConfig.DegreeOfParallelismNewFolder,
                    BoundedCapacity = MeldaRixSyncConfig.BoundCapacityNewFolder
                });

            _newFolderBuffer.LinkTo(_newFolderAction, new DataflowLinkOptions { PropagateCompletion = true });

            _fileUploadBuffer = new BufferBlock<NewFileDifference>(new DataflowBlockOptions
            {
                CancellationToken = _cancellationToken,
                BoundedCapacity = MeldaRixSyncConfig.BoundCapacityFileUpload
            });

            _fileUploadAction = new ActionBlock<NewFileDifference>(
                HandleFileUpload,
                new ExecutionDataflowBlockOptions
                {
                    CancellationToken = _cancellationToken,
                    MaxDegreeOfParallelism = MeldaRixSyncConfig.DegreeOfParallelismFileUpload,
                    BoundedCapacity = MeldaRixSyncConfig.BoundCapacityFileUpload
                });

            _fileUploadBuffer.LinkTo(_fileUploadAction, new DataflowLinkOptions { PropagateCompletion = true });

            // Hash checks run five at a time with room for fifty queued results. FileUploadHandler
            // awaits SendAsync into this block, so a full validation queue holds up upload
            // workers.
            _fileValidationAction = new ActionBlock<SfFileSyncResult>(async data =>
            {
                await ValidateFile(data);
            },
            new ExecutionDataflowBlockOptions
            {
                CancellationToken = _cancellationToken,
                MaxDegreeOfParallelism = 5,
                BoundedCapacity = 50
            });


            // Also completes the existing-folder action as soon as its buffer completes, alongside
            // the link's own completion propagation.
            _existingFolderBuffer.Completion.ContinueWith(task => { _existingFolderAction.Complete(); });

            // The validation action has no source link, so this continuation is what completes it;
            // without it the WhenAll in Sync would never finish. It runs whether the upload action
            // ended normally, faulted or was cancelled.
            _fileUploadAction.Completion.ContinueWith(task => { _fileValidationAction.Complete(); });
        }

        /// <summary>
        /// Runs the stages in dependency order and collects failures instead of stopping at the
        /// first: roots are queued, existing folders drain, then new folders, then uploads and
        /// validation. Captured exceptions are logged, and the first is rethrown at the end with
        /// its original stack trace through ExceptionDispatchInfo.
        /// </summary>
        private async Task Sync()
        {
            if (!_filesDiffOnly)
            {
                await Logger.WriteInfoLog("[Sync]>>>");
            }

            var exceptions = new List<ExceptionDispatchInfo>();

            // Reset before roots are queued, so no handler completes a buffer while roots are
            // still being sent.
            _havePutRootFoldersIntoQueue = false;
            try
            {
                // Stick the root folder in the diff queue.
                await PutRootFoldersInQueue();
            }
            catch (Exception e)
            {
                // The failure is kept for the end; roots queued before it are still processed.
                exceptions.Add(ExceptionDispatchInfo.Capture(e));
            }

            _havePutRootFoldersIntoQueue = true;

            // With no existing-folder work pending, no handler would ever reach its finally to
            // complete the buffer, so Sync completes it here. Example: if every root was new, or
            // every existing root finished before the flag was set, the existing stage ends at
            // once and Sync moves on.
            if (ExistingFoldersCount == 0)
            {
                _existingFolderBuffer.Complete();
            }

            // Diff all the items! When this block completes, the file upload queue
            // has been exhausted. The folder upload queue might have a few extra items,
            // though. We'll handle them down below.
            try
            {
                // Existing-folder handlers are the only producers of existing-folder work, and
                // they also add new folders, so new-folder completion cannot be decided before
                // this finishes.
                await _existingFolderAction.Completion;
            }
            catch (Exception e)
            {
                exceptions.Add(ExceptionDispatchInfo.Capture(e));
            }

            if (!_filesDiffOnly)
            {
                await Logger.WriteInfoLog("[Sync] existing folder action done.");
            }

            // If new-folder work is still queued or running, the last HandleNewFolder to finish
            // completes the buffer instead, since the existing stage is now done.
            if (CanMarkNewFolderBufferComplete())
            {
                await Logger.WriteInfoLog("[Sync] marking new folder buffer complete");
                _newFolderBuffer.Complete();
            }

            try
            {
                await _newFolderAction.Completion;
            }
            catch (Exception e)
            {
                exceptions.Add(ExceptionDispatchInfo.Capture(e));
            }

            if (!_filesDiffOnly)
            {
                await Logger.WriteInfoLog("[Sync] new folder action done.");
            }

            // Only folder handlers queue files, and both folder stages are finished, so no more
            // uploads can arrive. Completion flows to the upload action and then, through the
            // continuation in SetupQueues, to validation.
            _fileUploadBuffer.Complete();

            // Failures from the folder stages are logged before the wait on the remaining uploads,
            // and again afterwards.
            foreach (var exceptionDispatchInfo in exceptions)
            {
                await Logger.WriteInfoLog("[Sync] " + exceptionDispatchInfo.SourceException.ToString());
            }

            // A fault or cancellation of either block is thrown directly from here; it is not
            // added to the captured list.
            await Task.WhenAll(_fileUploadAction.Completion, _fileValidationAction.Completion);

            foreach (var exceptionDispatchInfo in exceptions)
            {
                Logger.WriteInfoLog("[Sync] captured exception:  " + exceptionDispatchInfo.SourceException.ToString()).Forget();
            }

            if (exceptions.Count != 0)
            {
                // Only the first captured exception is rethrown; the others appear only in the
                // log.
                exceptions.First().Throw();
            }

            if (!_filesDiffOnly)
            {
                await Logger.WriteInfoLog("[Sync]<<<");
            }
        }

        /// <summary>
        /// Pairs each source root with a MeldaRix counterpart. With CreateSourceFolderOnSF set, the
        /// counterpart is a subfolder of MeldaRixRoot named after the root; otherwise MeldaRixRoot
        /// itself is the counterpart and the root's contents are diffed straight into it.
        /// </summary>
        private async Task PutRootFoldersInQueue()
        {
            Folder sfRootFolder = null;

            foreach (ISourceFolder rootFolder in _syncConfig.SourceFolderList)
            {
                if (_syncConfig.CreateSourceFolderOnSF)
                {
                    try
                    {
                        // Two attempts in all, with no pause between them, per RetryAsync. A null
                        // result is treated below as meaning there is no existing folder.
                        sfRootFolder = await RetryAsync(() => MeldaRixApiHelper.GetSubFolderWithName(_api, _syncConfig.MeldaRixRoot, rootFolder.Name, _cancellationToken), 2);
                    }
                    catch (Exception e)
                    {
                        if (!string.IsNullOrEmpty(_ownerEmailId))
                        {
                            AddToFailedAccountsList(_ownerEmailId);
                        }
                        Logger.WriteFailureLog($"Failed to upload {rootFolder.Creator} {rootFolder.DisplayName}. Error: {e.Message}").Forget();

                        // Skips only this root; the remaining roots are still queued.
                        continue;
                    }
                }
                else
                {
                    sfRootFolder = new Folder() { url = _syncConfig.MeldaRixRoot };
                }

                // Without a counterpart, the root is created under MeldaRixRoot and its whole
                // subtree is copied without diffing.
                if (sfRootFolder == null)
                {
                    // Folder doesn't exist. Create it as if it were a new folder so this process is already done.
                    await _newFolderBuffer.SendAsync(new NewFolderDifference { MeldaRixParent = new Folder { url = _syncConfig.MeldaRixRoot }, SourceFolder = rootFolder }, _cancellationToken);

                    // Counted after the send, so a fast handler may decrement first;
                    // _havePutRootFoldersIntoQueue keeps that brief zero or negative value from
                    // completing a buffer.
                    IncrementNewFoldersCount();
                }
                else
                {
                    await _existingFolderBuffer.SendAsync(
                        new ExistingFolderDifference
                        {
                            SourceFolder = rootFolder,
                            SourceParent = null,
                            MeldaRixFolder = sfRootFolder
                        },
                        _cancellationToken);

                    IncrementExistingFoldersCount();
                }
            }
        }

        private void AddToFailedAccountsList(string emailId)
        {
            // An id equal to this exact literal text is not recorded as a failed account.
            if (!emailId.Equals("-- All shared folders --"))
            {
                _cloudTransferDetail.FailedAccounts.Add(emailId);
            }
        }

        /// <summary>
        /// Wraps NewFolderHandler so that one folder's failure is logged and recorded without
        /// faulting the new-folder block. The filter lets an OperationCanceledException through
        /// only when this sync's token is cancelled, so real cancellation ends the block while any
        /// other cancellation is logged as a folder failure.
        /// </summary>
        private async Task HandleNewFolder(NewFolderDifference newFolderDifference)
        {
            try
            {
                await NewFolderHandler(newFolderDifference);
            }
            catch (Exception e) when (!(e is OperationCanceledException) || !_cancellationToken.IsCancellationRequested)
            {
                if (!string.IsNullOrEmpty(_ownerEmailId))
                {
                    AddToFailedAccountsList(_ownerEmailId);
                }

                Logger.WriteLog(new SfFolderSyncResult()
                {
                    Folder = newFolderDifference.SourceFolder,
                    Succeeded = false,
                    Exception = e,
                    SfFolder = newFolderDifference.MeldaRixParent,
                    ProcessedAt = DateTime.Now
                }).Forget();
            }
            finally
            {
                // Decremented in finally so the count drops for every item, including failed ones;
                // a leaked count would stop the buffer from ever completing.
                DecrementNewFoldersCount();

                // The existing stage must also be done, because existing-folder handlers can keep
                // adding new folders until then.
                if (_havePutRootFoldersIntoQueue && CanMarkNewFolderBufferComplete() && _existingFolderBuffer.Completion.IsCompleted)
                {
                    _newFolderBuffer.Complete();
                }
            }
        }

        /// <summary>
        /// All three must be zero: items waiting in the buffer, items handed to the action but not
        /// yet started, and items counted as being sent or running. Checking only the block counts
        /// would miss an item that a running handler is about to send.
        /// </summary>
        private bool CanMarkExistingFolderBufferComplete()
        {
            return _existingFolderBuffer.Count == 0 && _existingFolderAction.InputCount == 0 && ExistingFoldersCount == 0;
        }

        /// <summary>
        /// Counterpart for the new-folder stage; callers also make sure the existing stage is done
        /// before acting on it.
        /// </summary>
        private bool CanMarkNewFolderBufferComplete()
        {
            return _newFolderBuffer.Count == 0 && _newFolderAction.InputCount == 0 && NewFoldersCount == 0;
        }

        /// <summary>
        /// Creates the folder, then queues its files and child folders against the created folder.
        /// Nothing is diffed, because the remote folder is new.
        /// </summary>
        private async Task NewFolderHandler(NewFolderDifference newFolderDifference)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            ISourceFolder sourceFolder = newFolderDifference.SourceFolder;
            SfFolderSyncResult result = await UploadFolder(sourceFolder, newFolderDifference.MeldaRixParent);
            if (!result.Succeeded)
            {
                if (!string.IsNullOrEmpty(_ownerEmailId))
                {
                    AddToFailedAccountsList(_ownerEmailId);
                }

                Logger.WriteLog(result).Forget();
                // A folder that could not be created stops here, so none of its files or
                // subfolders are attempted.
                return;
            }

            _cancellationToken.ThrowIfCancellationRequested();
            var childFiles = await sourceFolder.GetChildFilesAsync(_cancellationToken);
            foreach (var newItem in childFiles)
            {
                bool isValidFile = true;

                if (newItem.FileType == FileType.DiskFile)
                {
                    // Path.GetExtension keeps the leading dot, so "notes.txt" gives ".txt" and a
                    // name without a dot gives an empty string; the ignore list must therefore
                    // hold dotted entries.
                    string fileExtension = Path.GetExtension(newItem.Name);
                    if (_transferDetail.FileTypesToIgnoreForTransfer.Contains(fileExtension))
                    {
                        isValidFile = false;
                        Logger.WriteInfoLog("Ignoring file: " + newItem.DisplayName).Forget();
                    }
                }

                if (isValidFile)
                {
                    // Non-disk files skip the date filter; disk files must fall inside the
                    // configured modified-date window.
                    if (newItem.FileType != FileType.DiskFile || ShouldUploadNewFile(newItem))
                    {
                        // Awaited because the upload stage is drained by a different block, so
                        // waiting for room only slows this handler.
                        await _fileUploadBuffer.SendAsync(new NewFileDifference() { SourceFile = newItem, MeldaRixParent = result.SfFolder, SourceParent = sourceFolder }, _cancellationToken);

                        IncrementPendingFileUploads();
                        _cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }

            _cancellationToken.ThrowIfCancellationRequested();
            var childFolders = await sourceFolder.GetChildFoldersAsync(_cancellationToken);
            foreach (var folder in childFolders)
            {
                IncrementNewFoldersCount();
                // Not awaited because this handler runs inside the block that drains this bounded
                // queue, and awaiting a full queue from every worker could stall the stage. The
                // count is raised first, so the item stays covered while the send is still
                // pending.
                _newFolderBuffer.SendAsync(new NewFolderDifference() { SourceFolder = folder, MeldaRixParent = result.SfFolder }, _cancellationToken).Forget();

                _cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Applies the lower bound and then the upper bound, each only when enabled; a false result
        /// from either FileFilters check drops the file with a log line.
        /// </summary>
        private bool ShouldUploadNewFile(ISourceFile sourceFile)
        {
            if (_syncConfig.UseLowerModifiedDate && !FileFilters.FilterBasedOnOldestModifiedTime(sourceFile, _syncConfig.LowerModifiedDate))
            {
                Logger.WriteInfoLog($"Ignoring file {sourceFile.DisplayName} created by {sourceFile.Creator} as it has modified time earlier than specified lower modified date filter");
                return false;
            }
            if (_syncConfig.UseUpperModifiedDate && !FileFilters.FilterBasedOnLatestModifiedTime(sourceFile, _syncConfig.UpperModifiedDate))
            {
                Logger.WriteInfoLog($"Ignoring file {sourceFile.DisplayName} created by {sourceFile.Creator} as it has modified time later than specified upper modified date filter");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same failure and cancellation handling as HandleNewFolder, applied to the diff stage.
        /// </summary>
        private async Task HandleExistingFolder(ISourceFolder folder, Folder sfFolder)
        {
            try
            {
                await ExistingFolderHandler(folder, sfFolder);
            }
            catch (Exception e) when (!(e is OperationCanceledException) || !_cancellationToken.IsCancellationRequested)
            {
                if (!string.IsNullOrEmpty(_ownerEmailId))
                {
                    AddToFailedAccountsList(_ownerEmailId);
                }

                Logger.WriteLog(new SfFolderSyncResult()
                {
                    Folder = folder,
                    Succeeded = false,
                    Exception = e,
                    SfFolder = sfFolder,
                    ProcessedAt = DateTime.Now
                }).Forget();
            }
            finally
            {
                DecrementExistingFoldersCount();

                // Any handler may be the last one. Once all roots are queued, the handler that
                // finds no pending existing-folder work completes the buffer, which lets Sync move
                // on.
                if (_havePutRootFoldersIntoQueue && CanMarkExistingFolderBufferComplete())
                {
                    _existingFolderBuffer.Complete();
                }
            }
        }

        /// <summary>
        /// Diffs one source folder against its MeldaRix folder and routes each difference to its
        /// stage: new files to upload, existing subfolders back to this stage for another diff, and
        /// new subfolders to creation.
        /// </summary>
        private async Task ExistingFolderHandler(ISourceFolder folder, Folder sfFolder)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            // Up to five diff attempts with no delay between them; cancellation during the retries
            // ends the loop at once.
            IFileFolderDifference[] differences = await RetryAsync(async () => { return await _differ.Diff(folder, sfFolder); }, 5);

            _cancellationToken.ThrowIfCancellationRequested();

            IEnumerable<NewFileDifference> newFiles = differences.WhereType<NewFileDifference>();
            // These files already come from the differ, which was given the modified-date window
            // in the constructor, so only the extension filter is applied here.
            foreach (var newItem in newFiles)
            {
                bool isValidFile = true;

                if (newItem.SourceFile.FileType == FileType.DiskFile)
                {
                    string fileExtension = Path.GetExtension(newItem.SourceFile.Name);
                    if (_transferDetail.FileTypesToIgnoreForTransfer.Contains(fileExtension))
                    {
                        isValidFile = false;
                        Logger.WriteInfoLog("Ignoring file: " + newItem.SourceFile.DisplayName).Forget();
                    }
                }

                if (isValidFile)
                {
                    await _fileUploadBuffer.SendAsync(newItem, _cancellationToken);

                    IncrementPendingFileUploads();
                    _cancellationToken.ThrowIfCancellationRequested();
                }
            }

            if (!_filesDiffOnly)
            {
                IEnumerable<ExistingFolderDifference> existingFolders = differences.WhereType<ExistingFolderDifference>();
                foreach (var exFolder in existingFolders)
                {
                    IncrementExistingFoldersCount();
                    // Not awaited, for the same reason as child folders in NewFolderHandler: this
                    // handler runs in the block that drains this queue.
                    _existingFolderBuffer.SendAsync(exFolder, _cancellationToken).Forget();

                    _cancellationToken.ThrowIfCancellationRequested();
                }

                IEnumerable<NewFolderDifference> newFolders = differences.WhereType<NewFolderDifference>();
                foreach (var nFolder in newFolders)
                {
                    IncrementNewFoldersCount();
                    // Awaited because the new-folder stage never sends to the existing-folder
                    // stage, so waiting for room cannot loop back on this handler.
                    await _newFolderBuffer.SendAsync(nFolder, _cancellationToken);

                    _cancellationToken.ThrowIfCancellationRequested();
                }
            }

            if (!_migrateDataOnly)
            {
                // Existing permissions are kept here (deleteExistingPermissions is false), and
                // source folders that are not disk folders and have no parent get no permission
                // changes.
                if (folder.FolderType == FolderType.DiskFolder || folder.Parent != null)
                {
                    await AddPeopleToFolder(false, folder, sfFolder.url);
                }
            }
        }

        /// <summary>
        /// Unlike the folder handlers, nothing is caught here. An exception escaping
        /// FileUploadHandler, such as one from its cancellation checks, faults the upload block and
        /// surfaces from Sync's WhenAll; the pending count drops either way.
        /// </summary>
        private async Task HandleFileUpload(NewFileDifference newFileDifference)
        {
            try
            {
                await FileUploadHandler(newFileDifference);
            }
            finally
            {
                DecrementPendingFileUploads();
            }
        }

        /// <summary>
        /// UploadFile reports failure through its result rather than by throwing. A successful
        /// upload that returned a file goes on to hash validation, while one without a file cannot
        /// be validated and is treated as failed.
        /// </summary>
        private async Task FileUploadHandler(NewFileDifference newFileDifference)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            SfFileSyncResult uploadStatus = await UploadFile(newFileDifference.SourceFile, newFileDifference.MeldaRixParent);

            _cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // The deletion task is not awaited, so the two catches only see exceptions thrown
                // before DeleteCachedFile returns its task.
                newFileDifference.SourceFile.DeleteCachedFile().Forget();
            }
            catch (NotImplementedException) { /* Ignore */ }
            catch (NotSupportedException) { /* Ignore */ }

            if (uploadStatus.Succeeded)
            {
                if (uploadStatus.SfFile != null)
                {
                    // Awaiting here applies the validation block's limit of fifty queued results
                    // to the upload workers.
                    await _fileValidationAction.SendAsync(uploadStatus, _cancellationToken);
                }
                else
                {
                    if (!string.IsNullOrEmpty(_ownerEmailId))
                    {
                        AddToFailedAccountsList(_ownerEmailId);
                    }

                    Logger.WriteFailureLog($"Uploaded but failed to validate content. File: {newFileDifference.SourceFile.Creator} {newFileDifference.SourceFile.DisplayName}").Forget();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_ownerEmailId))
                {
                    AddToFailedAccountsList(_ownerEmailId);
                }

                Logger.WriteLog(uploadStatus).Forget();
            }
        }

        /// <summary>
        /// Decides final success by comparing the hash taken from the cached source during upload
        /// with the uploaded file. A mismatch or a comparison error marks the result failed and
        /// deletes the uploaded copy, while a match updates OnPrem totals. Each result is logged
        /// unless cancellation is thrown first.
        /// </summary>
        private async Task ValidateFile(SfFileSyncResult fileSyncResult)
        {
            if (fileSyncResult.Succeeded)
            {
                try
                {
                    fileSyncResult.Succeeded = await MeldaRixDiff.CompareHash(fileSyncResult.SourceFileHash, fileSyncResult.SfFile, fileSyncResult.UploadMethod, _cancellationToken);
                }
                catch (Exception ex)
                {
                    Logger.WriteInfoLog("[ValidateFile] error: " + ex.ToString()).Forget();
                    fileSyncResult.Succeeded = false;
                    fileSyncResult.Exception = ex;
                }
                // Cancellation thrown here faults the validation block before the result is
                // logged.
                _cancellationToken.ThrowIfCancellationRequested();

                if (!fileSyncResult.Succeeded)
                {
                    try
                    {
                        // A failed delete is only logged; the result is still reported as failed.
                        await RemoveFile(fileSyncResult.SfFile);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteInfoLog("[ValidateFile] error in RemoveFile: " + ex.ToString()).Forget();
                    }

                    if (!string.IsNullOrEmpty(_ownerEmailId))
                    {
                        AddToFailedAccountsList(_ownerEmailId);
                    }

                    _transferDetail?.IncrementTotalFileUploadsFailed();

                    // Keeps the comparison exception when there was one; a plain hash mismatch
                    // gets this message instead.
                    if (fileSyncResult.Exception == null)
                    {
                        fileSyncResult.Exception = new Exception("MD5 hashes do not match.");
                    }

                    // Progress exists only for OnPrem runs, so it is touched only behind this
                    // check.
                    if (_migrationType == ToolType.OnPrem)
                    {
                        fileSyncResult.Progress.FileState = ProgressValue.State.Failed;
                        fileSyncResult.Progress.Progress = 0;
                    }
                }
                else
                {
                    if (_migrationType == ToolType.OnPrem)
                    {
                        // Totals are updated only after the hashes match, so OnPrem counts reflect
                        // validated files.
                        _transferDetail.IncrementTotalFilesUploaded();
                        _transferDetail.IncreaseUploadedFilesSize(fileSyncResult.SourceFile.Size);
                        fileSyncResult.Progress.FileState = ProgressValue.State.Complete;
                    }

                    Logger.WriteUploadedFilePath(fileSyncResult.SourceFile.Creator + " " + fileSyncResult.SourceFile.FullName).Forget();
                }

                _cancellationToken.ThrowIfCancellationRequested();
            }

            Logger.WriteLog(fileSyncResult).Forget();
        }
        /// <summary>
        /// Creates the folder, retrying up to 10 times in all, with delays from
        /// MeldaRixSyncConfig.RetryStep that advance one step per failure and then stay at the
        /// last entry.
        /// </summary>
        public async Task<SfFolderSyncResult> UploadFolder(ISourceFolder folder, Folder sfParent)
        {
            Exception error = null;
            ProgressValue progress = null;

            if (_migrationType == ToolType.OnPrem)
            {
                progress = new ProgressValue
                {
                    FileName = folder.Name,
                    FilePath = folder.DisplayName,
                    Maximum = 1,
                };
            }

            try
            {
                int delayStep = 0;
                // Once a create fails with a name-already-exists error, later attempts look up the
                // existing child instead of creating again. Example: attempt 1 creates the folder
                // but metadata fails; attempt 2's create hits the existing name; attempt 3 finds
                // the folder by its converted name, ignoring case, and returns it without
                // reapplying metadata or permissions.
                bool alreadyExistsError = false;

                Folder sfFolder = await RetryAsync<Folder>(async () =>
                {
                    try
                    {
                        if (alreadyExistsError)
                        {
                            Logger.WriteInfoLog($"UploadFolder - MeldaRix 'name already exists' exception caught when creating folder {folder.DisplayName} created by {folder.Creator}").Forget();

                            var sfFolderAlreadyCreated = (await _api.Items.GetChildren(sfParent.url).ExecuteAsync(_cancellationToken)).Feed
                                .WhereType<Folder>()
                                .FirstOrDefault(c => c.Name.Equals(SfItemNameConversionHelper.ConvertToSfItemName(folder.Name), StringComparison.CurrentCultureIgnoreCase));

                            // May be null when no child matches; RetryAsync then returns null and
                            // the last error is thrown below.
                            return sfFolderAlreadyCreated;
                        }

                        Folder newSfFolder = await CreateFolder(folder, sfParent, progress);

                        if (_syncConfig.MigrateMetadata)
                        {
                            await MeldaRixItemMetadataHelper.SendMetadataToMeldarixAsync(_api, folder.FullName, newSfFolder.url, true, _cancellationToken);
                        }

                        if (!_migrateDataOnly)
                        {
                            // New folders pass deleteExistingPermissions as true, unlike existing
                            // folders.
                            await AddPeopleToFolder(true, folder, newSfFolder.url);
                        }

                        return newSfFolder;
                    }
                    catch (OperationCanceledException e)
                    {
                        // Only cancellation of this sync's token stops the retries; any other
                        // cancellation is retried like an ordinary failure.
                        if (_cancellationToken.IsCancellationRequested)
                        {
                            throw;
                        }
                        error = e;
                    }
                    catch (ODataException e)
                    {
                        if (e.Unwrap().Message.ToLower().Contains("name already exists"))
                        {
                            alreadyExistsError = true;
                        }
                        error = e;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    // With a RetryStep of {2, 5, 30}, successive failures wait 2, 5, 30, 30
                    // seconds and so on; the wait also follows the final attempt before its error
                    // escapes.
                    Logger.WriteInfoLog($"{folder.DisplayName} created by {folder.Creator} failure." + string.Format(" Delaying retry for {0} secs. ", MeldaRixSyncConfig.RetryStep[delayStep]) + $"Error: {error.Unwrap()}").Forget();
                    await Task.Delay(TimeSpan.FromSeconds(MeldaRixSyncConfig.RetryStep[delayStep]));
                    if (delayStep < MeldaRixSyncConfig.RetryStep.Count() - 1)
                    {
                        delayStep += 1;
                    }

                    throw error;
                }, MeldaRixSyncConfig.FolderRetryCount).ConfigureAwait(false);

                // Reached when the already-exists lookup found nothing; error then still holds the
                // name-already-exists exception from the earlier attempt.
                if (sfFolder == null)
                {
                    throw error;
                }

                if (_migrationType == ToolType.OnPrem)
                {
                    _transferDetail?.IncrementTotalFoldersUploaded();
                    progress.Progress = 1;
                    progress.FileState = ProgressValue.State.Complete;
                }

                return new SfFolderSyncResult
                {
                    Succeeded = true,
                    Folder = folder,
                    SfFolder = sfFolder,
                    ProcessedAt = DateTimeOffset.Now
                };
            }
            catch (OperationCanceledException e)
            {
                // Failures become a result with Succeeded false instead of propagating;
                // cancellation marks OnPrem progress as Cancelled rather than Failed.
                if (_migrationType == ToolType.OnPrem)
                {
                    progress.Progress = 0;
                    progress.FileState = ProgressValue.State.Cancelled;
                }
                return new SfFolderSyncResult { Succeeded = false, Exception = e, Folder = folder, ProcessedAt = DateTimeOffset.Now };
            }
            catch (Exception e)
            {
                if (_migrationType == ToolType.OnPrem)
                {
                    progress.Progress = 0;
                    progress.FileState = ProgressValue.State.Failed;
                }
                return new SfFolderSyncResult { Succeeded = false, Exception = e, Folder = folder, ProcessedAt = DateTimeOffset.Now };
            }
        }

        /// <summary>
        /// Reads only the enabled permission kinds and leaves the others null, then fills in source
        /// and MeldaRix details and applies them; with all three flags false, nothing is read or
        /// applied.
        /// </summary>
        private async Task AddPeopleToFolder(bool deleteExistingPermissions, ISourceFolder sourceFolder, Uri meldarixFolderUri)
        {
            FolderPermissionInfo folderPermissionInfo = new FolderPermissionInfo
            {
                SourceFolder = sourceFolder,
                MeldaRixFolderUri = meldarixFolderUri,
            };

            UserPermissionInfo ownerInfo = null;
            IEnumerable<UserPermissionInfo> otherUsersInfo = null;
            IEnumerable<GroupPermissionInfo> groupsInfo = null;

            // get permission details
            if (_applyOwnerPermissions)
            {
                ownerInfo = await sourceFolder.GetOwnerPermissionInfoAsync(_cancellationToken);
            }

            if (_applyUsersPermissions)
            {
                otherUsersInfo = await sourceFolder.GetOtherUsersPermissionInfoAsync(_cancellationToken);
            }

            if (_applyGroupsPermissions)
            {
                groupsInfo = await sourceFolder.GetGroupsPermissionInfoAsync(_cancellationToken);
            }

            if (_applyOwnerPermissions || _applyUsersPermissions || _applyGroupsPermissions)
            {
                PermissionMigrationHelper.FillSourcePermissionInfo(folderPermissionInfo, ownerInfo, otherUsersInfo, groupsInfo);
                await PermissionMigrationHelper.FillMeldaRixPermissionInfo(folderPermissionInfo, _applyOwnerPermissions, _applyUsersPermissions, _applyGroupsPermissions, _cancellationToken);

                // sync permissions
                await PermissionMigrationHelper.ApplyPermissionsAsync(deleteExistingPermissions, _applyOwnerPermissions, _applyUsersPermissions, _applyGroupsPermissions, _api, folderPermissionInfo, meldarixFolderUri, _cancellationToken);
            }
        }

        /// <summary>
        /// Uploads one file with retries and returns a result instead of throwing. Files listed as
        /// inaccessible (OnPrem) and paths too long to resolve fail at once, with no upload
        /// attempt; access-denied and file-in-use errors end the retries early through
        /// RetryNotPossibleException.
        /// </summary>
        public async Task<SfFileSyncResult> UploadFile(ISourceFile file, Folder sfParent)
        {
            ProgressValue progress = null;

            if (_migrationType == ToolType.OnPrem)
            {
                progress = new ProgressValue
                {
                    FileName = file.Name,
                    FilePath = file.DisplayName,
                    Maximum = file.Size,
                };

                // Matched by DisplayName against the list kept in TransferDetail.
                if (_transferDetail.FilesNotAccessible.Contains(file.DisplayName))
                {
                    _transferDetail.IncrementTotalFileUploadsFailed();
                    progress.Progress = 0;
                    progress.FileState = ProgressValue.State.Failed;
                    ReportProgress(progress);
                    return new SfFileSyncResult { Succeeded = false, Exception = new Exception("File inaccessible"), SourceFile = file, SfParent = sfParent, ProcessedAt = DateTimeOffset.Now };
                }
            }

            try
            {
                // Reading FullName is enough to raise PathTooLongException before any caching or
                // upload work starts.
                _ = file.FullName;
            }
            catch (PathTooLongException ptle)
            {
                if (_migrationType == ToolType.OnPrem)
                {
                    if (file.Size == 0)
                    {
                        // A zero-byte file would give a progress maximum of zero, so it is raised
                        // to one before the failed state is reported.
                        progress.Maximum = 1;
                    }
                    _transferDetail?.IncrementTotalFileUploadsFailed();
                    progress.Progress = 0;
                    progress.FileState = ProgressValue.State.Failed;
                    ReportProgress(progress);
                }
                return new SfFileSyncResult { Succeeded = false, Exception = ptle, SourceFile = file, SfParent = sfParent, ProcessedAt = DateTimeOffset.Now };
            }

            string sourceFileHash = string.Empty;

            try
            {
                int delayStep = 0;
                Logger.WriteInfoLog($"Uploading file {file.DisplayName} created by {file.Creator}").Forget();

                // Reports progress once, on the first attempt, and not again on each retry.
                bool progressReported = false;
                var (sfFile, uploadMethod) = await RetryAsync(async () =>
                {
                    Exception error;
                    try
                    {
                        if (_migrationType == ToolType.OnPrem && !progressReported)
                        {
                            progressReported = true;
                            ReportProgress(progress);
                        }

                        using (var cachedFile = await _cache.Cache(file, _cancellationToken).ConfigureAwait(false))
                        {
                            var uploadResult = await _uploader.Upload(cachedFile, sfParent, progress, _cancellationToken);

                            // Do this within the retryasync section so a stream hash error can natually
                            // retry the upload process.
                            using (var stream = await cachedFile.GetContent(_cancellationToken))
                            {
                                // The hash comes from the cached copy that was passed to the
                                // uploader; ValidateFile later compares it with the uploaded file.
                                sourceFileHash = MeldaRixDiff.GetFileHash(stream, _cancellationToken);
                            }

                            if (_syncConfig.MigrateMetadata)
                            {
                                await MeldaRixItemMetadataHelper.SendMetadataToMeldarixAsync(_api, file.FullName, uploadResult.Item1.url, false, _cancellationToken);
                            }

                            return uploadResult;
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        if (_cancellationToken.IsCancellationRequested)
                        {
                            throw;
                        }
                        error = e;
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        // RetryNotPossibleException makes RetryAsync stop and rethrow the inner
                        // exception, which the outer catch turns into a failed result.
                        throw new RetryNotPossibleException("File Inaccessible", e);
                    }
                    catch (IOException e)
                    {
                        // Matched on the message text; any other IOException is retried.
                        if (e.Message.Contains("it is being used by another process"))
                        {
                            throw new RetryNotPossibleException("File in use.", e);
                        }
                        error = e;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    await Logger.WriteInfoLog($"{file.DisplayName} created by {file.Creator} failed." + string.Format(" Delaying retry for {0} secs.", MeldaRixSyncConfig.RetryStep[delayStep]) + string.Format(" Error: {0}", error.Unwrap()));

                    // This wait ends early when the sync is cancelled.
                    await Task.Delay(TimeSpan.FromSeconds(MeldaRixSyncConfig.RetryStep[delayStep]), _cancellationToken);
                    if (delayStep < MeldaRixSyncConfig.RetryStep.Count() - 1)
                    {
                        delayStep += 1;
                    }

                    throw error;
                }, MeldaRixSyncConfig.FileRetryCount);

                return new SfFileSyncResult
                {
                    Succeeded = true,
                    SourceFile = file,
                    SfFile = sfFile,
                    ProcessedAt = DateTimeOffset.Now,
                    Progress = progress,
                    SourceFileHash = sourceFileHash,
                    UploadMethod = uploadMethod
                };
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is not counted as a failed upload; other errors add to the failed
                // total for OnPrem runs.
                if (_migrationType == ToolType.OnPrem)
                {
                    progress.Progress = 0;
                    progress.FileState = ProgressValue.State.Cancelled;
                }
                return new SfFileSyncResult { Succeeded = false, Exception = e, SourceFile = file, SfParent = sfParent, ProcessedAt = DateTimeOffset.Now };
            }
            catch (Exception e)
            {
                if (_migrationType == ToolType.OnPrem)
                {
                    _transferDetail?.IncrementTotalFileUploadsFailed();
                    progress.Progress = 0;
                    progress.FileState = ProgressValue.State.Failed;
                }
                return new SfFileSyncResult { Succeeded = false, Exception = e, SourceFile = file, SfParent = sfParent, ProcessedAt = DateTimeOffset.Now };
            }
        }

        /// <summary>
        /// Passes the progress direclty to the GUI but only if there
        /// is something listening.
        /// </summary>
        internal void ReportProgress(ProgressValue progress)
        {
            _progressBarWorker?.Report(progress);
        }

        /// <summary>
        /// Names the folder with SfItemNameConversionHelper, the same conversion UploadFolder's
        /// already-exists lookup matches against, and returns the created folder with Zone
        /// expanded.
        /// </summary>
        private async Task<Folder> CreateFolder(ISourceFolder folder, Folder sfParent, ProgressValue progressValue = null)
        {
            if (progressValue != null)
            {
                progressValue.FileState = ProgressValue.State.InProgress;
            }

            Folder newFolder = new Folder
            {
                Name = SfItemNameConversionHelper.ConvertToSfItemName(folder.Name)
            };

            return await _api.Items.CreateFolder(sfParent.url, newFolder).Expand("Zone").ExecuteAsync(_cancellationToken);
        }

        /// <summary>
        /// Called after a failed hash check to delete the uploaded file by its url.
        /// </summary>
        private async Task RemoveFile(MeldaRix.Api.Client.Models.File file)
        {
            await _api.Items.Delete(file.url).ExecuteAsync(_cancellationToken);
        }

        /// <summary>
        /// retryCount is the total number of attempts, not extra retries: with 5, the first four
        /// failures are retried and the fifth is rethrown, and 1 or less gives a single attempt. No
        /// delay is added here; callers wait inside f.
        /// </summary>
        private async Task<T> RetryAsync<T>(Func<Task<T>> f, int retryCount)
        {
            while (true)
            {
                try
                {
                    // ConfigureAwait(false) is needed because we don't want the main UI thread to be captured and blocked.
                    return await f.Invoke().ConfigureAwait(false);
                }
                catch (RetryNotPossibleException e)
                {
                    throw e.InnerException;
                }
                catch
                {
                    // A cancelled token turns any failure into OperationCanceledException and ends
                    // the loop, so retries never outlive cancellation.
                    _cancellationToken.ThrowIfCancellationRequested();
                    if (retryCount <= 1)
                    {
                        throw;
                    }
                    retryCount -= 1;
                }
            }
        }

        /// <summary>
        /// All counters change through Interlocked because handlers in several blocks run in
        /// parallel and update them concurrently.
        /// </summary>
        private void IncrementExistingFoldersCount()
        {
            Interlocked.Increment(ref _existingFoldersCount);
        }

        private void DecrementExistingFoldersCount()
        {
            Interlocked.Decrement(ref _existingFoldersCount);
        }

        private void IncrementNewFoldersCount()
        {
            Interlocked.Increment(ref _newFoldersCount);
        }

        private void DecrementNewFoldersCount()
        {
            Interlocked.Decrement(ref _newFoldersCount);
        }

        private void IncrementPendingFileUploads()
        {
            Interlocked.Increment(ref _pendingFileUploads);
        }

        private void DecrementPendingFileUploads()
        {
            Interlocked.Decrement(ref _pendingFileUploads);
        }
    }
}
