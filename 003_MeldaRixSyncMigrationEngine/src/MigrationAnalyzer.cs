/*
 * Pre-analyzes source folders before a migration, tallying files, sizes, file types, unreadable
 * items and, optionally, accounts missing on the remote side into the shared TransferDetail. Three
 * dataflow pipelines carry the work, each a buffer linked to an action block running up to 10
 * items at once. Existing folders are diffed against their remote counterpart, new folders are
 * walked recursively, and every folder found is queued for counting its own files. Existing-folder
 * handlers feed the other two pipelines, and new-folder handlers feed the file pipeline, so
 * AnalyzeFileSystem completes them in that order. The existing pipeline re-queues into itself, so
 * a shared counter detects its end.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Runtime.ExceptionServices;
using System.IO;
using MeldaRix.Sync.MigrationEngine.Helpers;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Api.Client.Exceptions;

namespace MeldaRix.Sync.MigrationEngine
{
    public class MigrationAnalyzer
    {
        /// <summary>
        /// Counts the immediate files of each queued folder; root, new and diffed folders all flow
        /// into it.
        /// </summary>
        private ActionBlock<ISourceFolder> _directoryFilesProcessor;

        private BufferBlock<ISourceFolder> _directoryFilesProcessBuffer;

        /// <summary>
        /// Pairs of source folder and remote folder URL to diff. Handlers push existing subfolders
        /// back into this same buffer, so it cannot simply be completed once the roots are sent.
        /// </summary>
        private BufferBlock<ExistingFolderInfo> _existingFolderBuffer;

        private ActionBlock<ExistingFolderInfo> _existingFolderAction;

        /// <summary>
        /// Folders absent on the remote side; each is walked recursively so that its whole subtree
        /// is queued for file counting.
        /// </summary>
        private BufferBlock<ISourceFolder> _newFolderBuffer;
        private ActionBlock<ISourceFolder> _newFolderAction;

        MeldaRixDiff _differ;

        CancellationToken _cancellationToken;

        TransferDetail _transferDetail;

        IMeldaRixClient _meldaRixClient;

        /// <summary>
        /// Existing-folder items queued but not yet finished; raised as items are queued and
        /// lowered in the handler's finally block, it reaches zero only when no diff work remains.
        /// </summary>
        long _existingFoldersCount;

        long ExistingFoldersCount
        {
            get
            {
                return Interlocked.Read(ref _existingFoldersCount);
            }
        }

        long _newFoldersCount;

        SfUsersAndGroupsInfoProvider _sfUsersAndGroupsInfoProvider;

        /// <summary>
        /// When true, an existing folder is diffed only for its own files, and no subfolders are
        /// queued.
        /// </summary>
        bool _filesDiffOnly;

        PreAnalysisConfig _preAnalysisConfig;
        /// <summary>
        /// Stays false while roots are being queued, so a handler that finishes early cannot
        /// complete the existing buffer before the remaining roots are sent.
        /// </summary>
        bool _havePutAllRootFoldersInQueue;

        public MigrationAnalyzer(PreAnalysisConfig preAnalysisConfig)
        {
            _transferDetail = preAnalysisConfig.TransferDetail;
            _cancellationToken = preAnalysisConfig.CancellationToken;
            _meldaRixClient = preAnalysisConfig.MeldaRixClient;
            _filesDiffOnly = preAnalysisConfig.FilesDiffOnly;
            _sfUsersAndGroupsInfoProvider = preAnalysisConfig.SfUsersAndGroupsInfoProvider;
            _preAnalysisConfig = preAnalysisConfig;

            _directoryFilesProcessBuffer = new BufferBlock<ISourceFolder>();
            // Up to 10 folders are processed concurrently, and AnalyzeFilesOfFolder adds per-file
            // parallelism on top, so TransferDetail is updated from many threads at once.
            _directoryFilesProcessor = new ActionBlock<ISourceFolder>(folderInfo =>
            {
                return this.AnalyzeFilesOfFolder(folderInfo);

            }, new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 10 });


            // PropagateCompletion lets Complete() on the buffer flow on to the action block, whose
            // Completion is awaited once the queued items drain.
            _directoryFilesProcessBuffer.LinkTo(_directoryFilesProcessor, new DataflowLinkOptions() { PropagateCompletion = true });

            var diffConfig = new MeldaRixDiffConfig()
            {
                IgnoreFilesModifiedOnSF = preAnalysisConfig.IgnoreFilesModifiedOnSF,
                UseLowerModifiedDate = preAnalysisConfig.UseLowerModifiedDate,
                LowerModifiedDate = preAnalysisConfig.LowerModifiedDate,
                UpperModifiedDate = preAnalysisConfig.UpperModifiedDate,
                UseUpperModifiedDate = preAnalysisConfig.UseUpperModifiedDate,
            };

            // A single differ is shared by all concurrent existing-folder handlers.
            _differ = new MeldaRixDiff(_meldaRixClient, null, _cancellationToken, diffConfig);


            _existingFolderBuffer = new BufferBlock<ExistingFolderInfo>();
            _existingFolderAction = new ActionBlock<ExistingFolderInfo>(folderInfo =>
            {
                return this.ExistingFolderHandler(folderInfo);

            }, new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 10 });

            _existingFolderBuffer.LinkTo(_existingFolderAction, new DataflowLinkOptions() { PropagateCompletion = true });



            _newFolderBuffer = new BufferBlock<ISourceFolder>();
            _newFolderAction = new ActionBlock<ISourceFolder>(dirInfo =>
            {
                return this.NewFolderHandler(dirInfo);

            }, new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = 10 });

            _newFolderBuffer.LinkTo(_newFolderAction, new DataflowLinkOptions() { PropagateCompletion = true });
        }

        /// <summary>
        /// Returns when all three pipelines have drained. The order matters: completing the
        /// new-folder or file buffers earlier would make later SendAsync calls from still-running
        /// handlers be declined, and those folders would drop out of the counts.
        /// </summary>
        public async Task AnalyzeFileSystem()
        {

            _havePutAllRootFoldersInQueue = false;
            await this.PutRootFoldersInQueue().ConfigureAwait(false);
            _havePutAllRootFoldersInQueue = true;
            // Handlers that finished before the flag was set could not complete the buffer
            // themselves. If the count is already zero here, because there were no existing roots
            // or all of them are done, the buffer is completed now.
            if (this.ExistingFoldersCount == 0)
            {
                _existingFolderBuffer.Complete();
            }

            // A failure of the existing pipeline is held so the other pipelines still drain; Throw
            // then rethrows it with its original stack trace.
            ExceptionDispatchInfo exception = null;
            try
            {
                await this._existingFolderAction.Completion.ConfigureAwait(false);
            }
            catch(Exception e)
            {
                exception = ExceptionDispatchInfo.Capture(e);
            }

            _newFolderBuffer.Complete();
            await this._newFolderAction.Completion.ConfigureAwait(false);
            _directoryFilesProcessBuffer.Complete();
            await this._directoryFilesProcessor.Completion.ConfigureAwait(false);

            if(exception != null)
            {
                exception.Throw();
            }
        }

        /// <summary>
        /// With SourceFolderInsideSFRoot, a same-named subfolder of the target is looked up, and
        /// the root is treated as new if none is found. Otherwise the target folder itself is the
        /// counterpart, so every root takes the existing path.
        /// </summary>
        async Task PutRootFoldersInQueue()
        {
            Folder sfFolder = null;

            foreach (var rootFolder in _preAnalysisConfig.RootDirectoryList)
            {
                if (_preAnalysisConfig.SourceFolderInsideSFRoot)
                {
                    sfFolder = await MeldaRixApiHelper.GetSubFolderWithName(_meldaRixClient, _preAnalysisConfig.MeldaRixFolderUri, rootFolder.Name, _cancellationToken);
                }
                else
                {
                    sfFolder = new Folder() { url = _preAnalysisConfig.MeldaRixFolderUri };
                }
                

                if (sfFolder == null)
                {
                    // A new root is queued both for its own files and for recursive enumeration,
                    // because enumeration only queues descendants.
                    await DataflowBlock.SendAsync(_directoryFilesProcessBuffer, rootFolder, _cancellationToken).ConfigureAwait(false);
                    await DataflowBlock.SendAsync(_newFolderBuffer, rootFolder, _cancellationToken).ConfigureAwait(false);
                    IncrementNewFoldersCount();
                }
                else
                {
                    // Raising the counter after sending is enough here, because no handler can
                    // complete the buffer until all roots are queued.
                    await DataflowBlock.SendAsync(_existingFolderBuffer, new ExistingFolderInfo() { SourceFolder = rootFolder, MeldaRixFolderUri = sfFolder.url }).ConfigureAwait(false);
                    IncrementExistingFoldersCount();
                }


            }
        }

        void IncrementExistingFoldersCount()
        {
            Interlocked.Increment(ref _existingFoldersCount);
        }

        void DecrementExistingFoldersCount()
        {
            Interlocked.Decrement(ref _existingFoldersCount);
        }

        void IncrementNewFoldersCount()
        {
            Interlocked.Increment(ref _newFoldersCount);
        }

        void DecrementNewFoldersCount()
        {
            Interlocked.Decrement(ref _newFoldersCount);
        }

        /// <summary>
        /// Errors other than cancellation are logged and swallowed, so one bad folder does not end
        /// the pipeline. The finally block decides whether this was the last pending item.
        /// </summary>
        async Task ExistingFolderHandler(ExistingFolderInfo folderInfo)
        {
            try
            {
                if (_preAnalysisConfig.GenerateMissingSfAccountsMap)
                {
                    await CreateOldAccountNewAccountMap(folderInfo.SourceFolder).ConfigureAwait(false);
                }

                await HandleExistingFolder(folderInfo).ConfigureAwait(false);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Logger.WriteInfoLog($"[ExistingFolderHandler] error: {e}").Forget();
            }
            finally
            {
                DecrementExistingFoldersCount();
                // Completes only when all roots are queued, nothing waits in the buffer or the
                // action's input queue, and the counter is zero. For example, with one root the
                // count is 1; if its diff queues two subfolders, the count rises to 3, and this
                // handler's decrement leaves 2, so nothing completes yet.
                if(_havePutAllRootFoldersInQueue && _existingFolderBuffer.Count == 0 && _existingFolderAction.InputCount == 0 && ExistingFoldersCount == 0)
                {
                    _existingFolderBuffer.Complete();
                }
            }

            // Checked after the finally block, so the counter is always lowered before
            // cancellation surfaces.
            _cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Diffs one source folder against the remote folder at the given URL and routes each kind
        /// of difference to its pipeline.
        /// </summary>
        async Task HandleExistingFolder(ExistingFolderInfo folderInfo)
        {
            var f = new Folder() { url = folderInfo.MeldaRixFolderUri };

            var differences = await _differ.Diff(folderInfo.SourceFolder, f);

            var newFolders = differences.WhereType<NewFolderDifference>();

            var existingFolders = differences.WhereType<ExistingFolderDifference>();

            //if _filesDiffOnly is false then process existing and new folders
            if (!_filesDiffOnly)
            {
                foreach (var sourceFolder in existingFolders)
                {
                    // Incremented before SendAsync, so a handler finishing concurrently cannot see
                    // zero and complete the buffer while this child is still pending.
                    IncrementExistingFoldersCount();
                    await DataflowBlock.SendAsync(_existingFolderBuffer, new ExistingFolderInfo() { SourceFolder = sourceFolder.SourceFolder, MeldaRixFolderUri = sourceFolder.MeldaRixFolder.url }, _cancellationToken).ConfigureAwait(false);
                    _cancellationToken.ThrowIfCancellationRequested();
                }

                foreach (var newFolder in newFolders)
                {
                    // New subfolders go both to the file pipeline and to the recursive walker, the
                    // same as new roots.
                    await DataflowBlock.SendAsync(_directoryFilesProcessBuffer, newFolder.SourceFolder, _cancellationToken).ConfigureAwait(false);
                    await DataflowBlock.SendAsync(_newFolderBuffer, newFolder.SourceFolder, _cancellationToken).ConfigureAwait(false);
                    IncrementNewFoldersCount();
                    _cancellationToken.ThrowIfCancellationRequested();
                }
            }
            //Always analyze modified files
            var files = differences.WhereType<NewFileDifference>();
            // These files are analyzed inline on the handler's thread rather than through the file
            // pipeline.
            foreach (var file in files)
            {
                AnalyzeFile(file.SourceFile);
                _cancellationToken.ThrowIfCancellationRequested();
            }

            return;
        }

        /// <summary>
        /// Walks one new folder, logging and swallowing errors other than cancellation. Completion
        /// of this pipeline is triggered by AnalyzeFileSystem, not from here.
        /// </summary>
        async Task NewFolderHandler(ISourceFolder sourceFolder)
        {
            try
            {
                if (_preAnalysisConfig.GenerateMissingSfAccountsMap)
                {
                    await CreateOldAccountNewAccountMap(sourceFolder).ConfigureAwait(false);
                }

                await EnumerateFoldersRecursively(sourceFolder).ConfigureAwait(false);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Logger.WriteInfoLog($"[NewFolderHandler] error: {e}").Forget();
            }
            finally
            {
                DecrementNewFoldersCount();
            }

            _cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Depth-first walk: each child is queued for file counting, then its own subtree is
        /// visited before the next sibling, all inside one new-folder handler.
        /// </summary>
        async Task EnumerateFoldersRecursively(ISourceFolder sourceFolder)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            IEnumerable<ISourceFolder> children = null;
            try
            {
                children = await sourceFolder.GetChildFoldersAsync(_cancellationToken).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException)
            {

                // An unreadable folder is recorded by display name and its subtree is skipped.
                // DirectoryNotFoundException is itself an IOException, so the later catch would
                // also cover it.
                _transferDetail.FoldersNotAccessible.Add(sourceFolder.DisplayName);
                return;
            }
            catch (DirectoryNotFoundException)
            {
                _transferDetail.FoldersNotAccessible.Add(sourceFolder.DisplayName);
                return;
            }
            catch (IOException)
            {
                _transferDetail.FoldersNotAccessible.Add(sourceFolder.DisplayName);
                return;
            }

            if (children == null || children.Count() == 0)
            {
                return;
            }
            // Only descendants are added to the folder total; the folder passed in is not counted
            // here.
            _transferDetail.IncreaseTotalFolders(children.Count());
            foreach (var subFolder in children)
            {
                await DataflowBlock.SendAsync(_directoryFilesProcessBuffer, subFolder, _cancellationToken).ConfigureAwait(false);
                await EnumerateFoldersRecursively(subFolder).ConfigureAwait(false);
            }
            _cancellationToken.ThrowIfCancellationRequested();
        }

        async Task AnalyzeFilesOfFolder(ISourceFolder sourceFolder)
        {
            _cancellationToken.ThrowIfCancellationRequested();

            IEnumerable<ISourceFile> files = null;
            try
            {
                // ToList runs inside the try, so errors raised while the file listing is
                // enumerated or filtered are also caught.
                files = (await sourceFolder.GetChildFilesAsync(_cancellationToken)
                                         .ConfigureAwait(false))
                    .Where(file => ShouldIncludeNewFile(file)).ToList();
            }
            catch (UnauthorizedAccessException)
            {
                _transferDetail.FoldersNotAccessible.Add(sourceFolder.DisplayName);
                return;
            }
            catch (IOException)
            {
                _transferDetail.FoldersNotAccessible.Add(sourceFolder.DisplayName);
                return;
            }

            if (files == null || files.Count() == 0)
            {
                return;
            }
            // The token makes ForEach stop starting new files and throw OperationCanceledException
            // once cancellation is requested.
            Parallel.ForEach(files, new ParallelOptions() { CancellationToken = _cancellationToken }, file =>
            {
                this.AnalyzeFile(file);
            });
        }

        /// <summary>
        /// With both date flags off, every file passes; otherwise a file is rejected as soon as an
        /// enabled filter returns false.
        /// </summary>
        bool ShouldIncludeNewFile(ISourceFile sourceFile)
        {
            if (_preAnalysisConfig.UseLowerModifiedDate && !FileFilters.FilterBasedOnOldestModifiedTime(sourceFile, _preAnalysisConfig.LowerModifiedDate))
            {
                return false;
            }

            if (_preAnalysisConfig.UseUpperModifiedDate && !FileFilters.FilterBasedOnLatestModifiedTime(sourceFile, _preAnalysisConfig.UpperModifiedDate))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Any error for one file, including cancellation, is logged with its message and not
        /// rethrown, so sibling files continue.
        /// </summary>
        void AnalyzeFile(ISourceFile file)
        {
            try
            {
                AnalyzeFileCore(file);
            }
            catch (Exception e)
            {
                Logger.WriteInfoLog("[AnalyzeFile] issue with file " + file.DisplayName + " : " + e.Message);
            }
        }

        void AnalyzeFileCore(ISourceFile file)
        {

            // GetExtension keeps the leading dot and returns an empty string for names without an
            // extension; for example, "report.pdf" gives ".pdf".
            var extension = Path.GetExtension(file.Name);
            // Ignored extensions are left out of the file count and total size but are still
            // recorded below as a seen file type.
            if (_transferDetail.FileTypesToIgnoreForTransfer.Contains(extension) == false)
            {
                _transferDetail.IncrementTotalFiles();
                _transferDetail.IncreaseTotalFileSize(file.Size);
            }
            _transferDetail.AddFileType(extension);

            // Only disk files are probed for read access; unreadable ones are listed with any
            // long-path prefix stripped.
            if (file.FileType == FileType.DiskFile && FileAccessibilityHelper.GetFileReadAccess(file.DisplayName) != FileReadAccess.Readable)
            {
                _transferDetail.FilesNotAccessible.Add(LongFilePathHelper.RemoveLongFilePathPrefix(file.DisplayName));
            }
        }

        /// <summary>
        /// Records owners, users and groups that cannot be found on MeldaRix, each kind only when
        /// its permission option is enabled.
        /// </summary>
        async Task CreateOldAccountNewAccountMap(ISourceFolder sourceFolder)
        {
            // Each lookup is awaited in turn, so one folder's account checks run sequentially.
            if (_preAnalysisConfig.OwnersPermission)
            {
                var ownerPermInfo = await sourceFolder.GetOwnerPermissionInfoAsync(_cancellationToken);
                await CheckIfUserExistsOnMeldaRix(ownerPermInfo);
            }

            if (_preAnalysisConfig.UsersPermission)
            {
                var usersPermInfo = await sourceFolder.GetOtherUsersPermissionInfoAsync(_cancellationToken);
                foreach (var userPermInfo in usersPermInfo)
                {
                    await CheckIfUserExistsOnMeldaRix(userPermInfo);
                }
            }

            if (_preAnalysisConfig.GroupsPermission)
            {
                var groupsPermInfo = await sourceFolder.GetGroupsPermissionInfoAsync(_cancellationToken);
                foreach (var groupPermInfo in groupsPermInfo)
                {
                    await CheckIfGroupsExistsOnMeldaRix(groupPermInfo);
                }
            }
        }

        /// <summary>
        /// Looks the user up by email. If absent, the user is recorded under its SourceId, with the
        /// email as display value, or the SourceId again when the email is null or empty.
        /// </summary>
        async Task CheckIfUserExistsOnMeldaRix(UserPermissionInfo userInfo)
        {
            var user = await _sfUsersAndGroupsInfoProvider.GetMeldaRixUserAsync(userInfo.EmailId, _cancellationToken);
            if (user == null)
            {
                _sfUsersAndGroupsInfoProvider.AddToAccountsNotPresentOnMeldarixList(AccountType.User, userInfo.SourceId, String.IsNullOrEmpty(userInfo.EmailId) ? userInfo.SourceId : userInfo.EmailId);
            }
        }

        /// <summary>
        /// Looks the group up by GroupGuid; a missing group is recorded with SourceId used for both
        /// values.
        /// </summary>
        async Task CheckIfGroupsExistsOnMeldaRix(GroupPermissionInfo groupInfo)
        {
            var group = await _sfUsersAndGroupsInfoProvider.GetMeldaRixGroupAsync(groupInfo.GroupGuid, _cancellationToken);
            if (group == null)
            {
                _sfUsersAndGroupsInfoProvider.AddToAccountsNotPresentOnMeldarixList(AccountType.Group, groupInfo.SourceId, groupInfo.SourceId);
            }
        }

        /// <summary>
        /// Queue item pairing a source folder with the remote folder URL it is diffed against.
        /// </summary>
        class ExistingFolderInfo
        {
            public ISourceFolder SourceFolder { get; set; }
            public Uri MeldaRixFolderUri { get; set; }


        }
    }
}
