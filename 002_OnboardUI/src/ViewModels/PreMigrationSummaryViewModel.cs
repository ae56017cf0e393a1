/*
 * Runs a pre-migration scan of the selected source folders and shows its results on the
 * confirm-transfer screen, then starts, schedules or abandons the transfer. When a
 * TransferConfigStateUpdateMessage reports the Summary state, the view model resets itself, loads
 * paths from UploadService.Uploader and the shared TransferJobConfigViewModel, and installs the
 * Back, Transfer/Schedule and Cancel buttons. It then runs the analysis through
 * PremigrationAnalysisHelper and, unless cancelled, estimates the upload time. One
 * CancellationTokenSource is shared by the analysis, the destination lookup, the speed test and
 * the permissions dialog. Every exit path cancels the analysis and waits for it to stop before it
 * moves on.
 */
using MeldaRix.Api.Client.Exceptions;
using Onboard.UI.Helpers;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Onboard.UI.Services.AnalyticsService;
using Onboard.UI.Models;
using System.Windows.Input;
using Onboard.UI.Extensions;
using Onboard.UI.Views;
using MeldaRix.Sync.MigrationEngine;
using Unity;
using Onboard.UI.Helpers.SpeedTest;
using GalaSoft.MvvmLight.Messaging;

using Logger = MeldaRix.Sync.MigrationEngine.Logger;

using System.Linq;
using MeldaRix.Sync.MigrationEngine.Source;
using MeldaRix.Sync.MigrationEngine.Extensions;
using Onboard.Utils;
using System.Windows;

namespace Onboard.UI.ViewModels
{
    /// <summary>
    /// Static helper that wraps MigrationAnalyzer so the view model only supplies the
    /// TransferDetail to fill and a cancellation token.
    /// </summary>
    static class PremigrationAnalysisHelper
    {
        /// <summary>
        /// Clears transferDetail, then lets the analyzer fill it. Cancellation is logged and
        /// swallowed, so callers see a normal return. Any other exception propagates to the caller
        /// after the finally block has logged the elapsed time and the counts gathered so far.
        /// </summary>
        public static async Task RunAnalysis(TransferDetail transferDetail, CancellationToken cancellationToken)
        {
            Logger.WriteAppLog("[RunAnalysis] >>>").Forget();
            DateTime startTime = DateTime.Now;
            // Counts from an earlier run would otherwise be added to, since the analyzer writes
            // into this same object.
            transferDetail.Reset();
            try
            {

                await RunAnalysisCore(transferDetail, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                await Logger.WriteAppLog("[RunAnalysis] Fetching file types cancelled");
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the log always records how
                // far the traversal got.
                TimeSpan timeTakenForTraversal = DateTime.Now - startTime;
                IEnumerable<ISourceFolder> allRoots = UploadService.Uploader.SourceFolderList;
                await Logger.WriteAppLog("[RunAnalysis] Time it took to traverse ({0}) is {1}", string.Join(", ", allRoots), timeTakenForTraversal);
                await Logger.WriteAppLog($"[RunAnalysis] Found {transferDetail.TotalFiles} files" +
                    $" and {transferDetail.TotalFolders} folders. " +
                    $"Total files size: {transferDetail.TotalFileSize.ToFileSizeString()}");
            }
        }

        /// <summary>
        /// Builds a PreAnalysisConfig from the upload service and the resolved
        /// TransferJobConfigViewModel, then awaits a full file-system analysis that writes its
        /// results into transferDetail.
        /// </summary>
        private static async Task RunAnalysisCore(TransferDetail transferDetail, CancellationToken cancellationToken)
        {

            UploadService uploader = UploadService.Uploader;
            
            TransferJobConfigViewModel configVM = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            IEnumerable<ISourceFolder> allRoots = UploadService.Uploader.SourceFolderList;
            // Stays false for any migration type other than the two ownership types; only those
            // copy the UploadRootFolder choice into the analyzer.
            bool sourceFolderInsideSFRoot = false;
            
            if(configVM.MigrationType == MigrationType.WithOwnershipToPersonalFolders || configVM.MigrationType == MigrationType.WithOwnershipToSharedFolders)
            {
                sourceFolderInsideSFRoot = configVM.UploadRootFolder;
            }

            // Resolves the destination folder's URI from the current DestinationId before the
            // analysis starts; the analyzer receives it along with the API client.
            Uri folderUri = uploader.RetrieveMeldaRixFolderUri(UploadService.Uploader.DestinationId);
            MigrationAnalyzer migrationAnalyzer = new MigrationAnalyzer(
                new PreAnalysisConfig
                {
                    CancellationToken = cancellationToken,
                    RootDirectoryList = allRoots,
                    SourceFolderInsideSFRoot = sourceFolderInsideSFRoot,
                    MeldaRixClient = uploader.ApiClient,
                    TransferDetail = transferDetail,
                    MeldaRixFolderUri = folderUri,
                    FilesDiffOnly = false,
                    IgnoreFilesModifiedOnSF = configVM.IgnoreFilesModifiedOnSF,
                    GenerateMissingSfAccountsMap = configVM.MigrationType != MigrationType.WithOwnershipToPersonalFolders,
                    SfUsersAndGroupsInfoProvider =configVM.SfUsersAndGroupsInfoProvider,
                    UseLowerModifiedDate = configVM.UseLowerModifiedDate,
                    UseUpperModifiedDate = configVM.UseUpperModifiedDate,
                    UpperModifiedDate = configVM.UpperModifiedDate,
                    LowerModifiedDate = configVM.LowerModifiedDate,
                    OwnersPermission = configVM.MigrateOwnership,
                    UsersPermission = configVM.MigrateUsersPermission,
                    GroupsPermission =configVM.MigrateGroupsPermission
                }
                ) ;

            // Once this returns, TransferDetail holds the totals, the inaccessible items and the
            // data the summary view binds to.
            await migrationAnalyzer.AnalyzeFileSystem();
        }
    }

    /// <summary>
    /// View model for the pre-migration summary. It is driven by messages and is reset every time
    /// the Summary state is entered.
    /// </summary>
    public class PreMigrationSummaryViewModel : ChildBaseViewModel
    {
        private string _migrationType = String.Empty;
        private string _destinationPath = String.Empty;
        /// <summary>
        /// Shown when an upload time estimate was attempted but GetEstimatedUploadTime returned
        /// null.
        /// </summary>
        private const string DefaultExpectedTimeStr = "Could not calculate";
        private string _expectedTimeStr = DefaultExpectedTimeStr;
        private bool _analysisRunning;
        private bool _calculatingExpectedTime;
        private bool _accountsGroupsConflictViewVisible;
        /// <summary>
        /// Starts as true and is recalculated in StartAnalysis's finally block from the number of
        /// accounts missing on the destination.
        /// </summary>
        private bool _accountsGroupsConflictExists = true;
        private bool _anyFileTypeExcluded;
        /// <summary>
        /// Replaced by Reset and by InitializeData. Cancel therefore only affects the run that
        /// started after the most recent replacement.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private long _numberOfInaccessibleItems;
        private bool _inaccessibleItemsLinkVisible;

        public DelegateCommand BackButtonCommand { get; private set; }
        public DelegateCommand TransferStartCommand { get; private set; }
        public DelegateCommand ScheduleJobCommand { get; private set; }
        public ICommand ShowFilesInUseCommand { get; private set; }
        public ICommand EditExcludedTypesListCommand { get; private set; }
        public ICommand OpenPermissionsFileCommand { get; private set; }
        public ICommand ViewSourceFoldersCommand { get; private set; }


        /// <summary>
        /// Points at the config view model's CurrentTransferDetail, so the analysis results are
        /// also visible to the job that is later created.
        /// </summary>
        public TransferDetail TransferDetail { get; private set; }
        public bool AnalysisRunning
        {
            get => _analysisRunning;
            private set { _analysisRunning = value; OnPropertyChanged(nameof(AnalysisRunning)); }
        }
        public string MigrationType
        {
            get => _migrationType;
            private set { _migrationType = value; OnPropertyChanged(nameof(MigrationType)); }
        }
        /// <summary>
        /// Set only when a single source folder is selected. It is a plain auto-property and raises
        /// no change notification.
        /// </summary>
        public string SourcePath { get; set; }
        public string DestinationPath
        {
            get => _destinationPath;
            private set { _destinationPath = value; OnPropertyChanged(nameof(DestinationPath)); }
        }

        public bool CalculatingExpectedTime
        {
            get => _calculatingExpectedTime;
            private set { _calculatingExpectedTime = value; OnPropertyChanged(nameof(CalculatingExpectedTime)); }
        }

        public string ExpectedTimeStr
        {
            get => _expectedTimeStr;
            private set { _expectedTimeStr = value; OnPropertyChanged(nameof(ExpectedTimeStr)); }
        }

        public bool AccountsGroupsConflictViewVisible
        {
            get { return _accountsGroupsConflictViewVisible; }
            set
            {
                _accountsGroupsConflictViewVisible = value;
                OnPropertyChanged(nameof(AccountsGroupsConflictViewVisible));
            }
        }

        public bool AccountsGroupsConflictExists
        {
            get { return _accountsGroupsConflictExists; }
            set { _accountsGroupsConflictExists = value; OnPropertyChanged(nameof(AccountsGroupsConflictExists)); }
        }

        public bool AnyFileTypeExcluded
        {
            get => _anyFileTypeExcluded;
            private set { _anyFileTypeExcluded = value; OnPropertyChanged(nameof(AnyFileTypeExcluded)); }
        }

        /// <summary>
        /// False only for WithOwnershipToPersonalFolders. It raises no change notification, so
        /// bindings read it when the view is built.
        /// </summary>
        public bool IsDestinationValid { get; private set; }


        public long NumberOfInaccessibleItems
        {
            get => _numberOfInaccessibleItems;
            private set { _numberOfInaccessibleItems = value; OnPropertyChanged(nameof(NumberOfInaccessibleItems)); }
        }

        public bool InaccessibleItemsLinkVisible
        {
            get => _inaccessibleItemsLinkVisible;
            set { _inaccessibleItemsLinkVisible = value; OnPropertyChanged(nameof(InaccessibleItemsLinkVisible)); }
        }

        /// <summary>
        /// A null list counts as not multiple. For example, one selected folder gives Count() == 1,
        /// so the result is false and SourcePath is used.
        /// </summary>
        public bool MultipleSourceFolderSelected
        {
            get => SourceFoldersList != null && SourceFoldersList.Count() > 1;
        }

        /// <summary>
        /// Calls SourceFoldersList.Count() with no null check, so it depends on InitializeData
        /// having set the list.
        /// </summary>
        public string ViewSourceFoldersLinkText
        {
            get => string.Format(AppResources.View_Source_Folders, SourceFoldersList.Count());
        }

        public IEnumerable<ISourceFolder> SourceFoldersList { get; set; }


        /// <summary>
        /// Registers with the MvvmLight default messenger for state changes and creates each
        /// command. Loading does not happen here; it waits for the Summary state message.
        /// </summary>
        public PreMigrationSummaryViewModel(MessagingService messagingService) : base(messagingService)
        {
            Messenger.Default.Register<TransferConfigStateUpdateMessage>(this, HandleTransferConfigStateUpdate);

            BackButtonCommand = new DelegateCommand(HandleBackButtonCommand);
            TransferStartCommand = new DelegateCommand(HandleTransferStartCommand);
            ScheduleJobCommand = new DelegateCommand(HandleScheduleJobCommand);
            EditExcludedTypesListCommand = new DelegateCommand(HandleEditExcludedTypesListCommand);
            ShowFilesInUseCommand = new DelegateCommand(ShowFilesInUse);
            OpenPermissionsFileCommand = new DelegateCommand(OpenPermissionsFileCommandHandler);
            ViewSourceFoldersCommand = new DelegateCommand(ViewSourceFoldersCommandHandler);
        }


        /// <summary>
        /// async void because it is a messenger callback. Messages for any state other than Summary
        /// are ignored.
        /// </summary>
        private async void HandleTransferConfigStateUpdate(TransferConfigStateUpdateMessage message)
        {
            if (message.TransferConfigState != TransferConfigState.Summary)
            {
                return;
            }
            await ShowThisView();
        }

        /// <summary>
        /// Signals the shared token, then polls every 500 ms until StartAnalysis's finally block
        /// clears AnalysisRunning. If no analysis is running, the loop exits at once.
        /// </summary>
        private async Task CancelAnalysis()
        {
            Logger.WriteAppLog($"[CancelAnalysis] AnalysisRunning = {AnalysisRunning} >>>").Forget();
            // Cancelling an already-cancelled source has no further effect, so repeated exits are
            // harmless.
            _cancellationTokenSource.Cancel();
            while (AnalysisRunning)
            {
                await Task.Delay(500);
            }


            Logger.WriteAppLog("[CancelAnalysis] <<<").Forget();

        }

        /// <summary>
        /// After the modal dialog closes, the inaccessible-item count and link visibility are
        /// recomputed from TransferDetail's current lists.
        /// </summary>
        private void ShowFilesInUse(object commandParam)
        {
            InaccessibleItemsDialog itemsDialog = new InaccessibleItemsDialog(TransferDetail);
            itemsDialog.ShowDialog();

            UpdateInaccessibleItemsView();
        }

        /// <summary>
        /// Returns to the PathSet state with ClearOldData = false, so earlier selections are kept.
        /// Compare GoBackToBrowseView, which clears them.
        /// </summary>
        private async void HandleBackButtonCommand(object param)
        {
            Logger.WriteAppLog("[HandleBackButtonCommand] >>>").Forget();
            // Waiting here ensures the analyzer has stopped writing into TransferDetail before the
            // state changes.
            await CancelAnalysis();
            Reset();
            _messagingService.SendMessage(
                    new TransferConfigStateUpdateMessage
                    {
                        TransferConfigState = TransferConfigState.PathSet,
                        ClearOldData = false
                    }
                    );
        }

        /// <summary>
        /// Stops the analysis, records the confirmation event, then hands off to StartTransfer,
        /// which builds and queues the direct job.
        /// </summary>
        private async void HandleTransferStartCommand(object param)
        {
            Logger.WriteAppLog("[HandleTransferStartCommand] >>>").Forget();
            await CancelAnalysis();

            TransferJobConfigViewModel configVM = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferConfirm.Transfer(configVM));
            StartTransfer();
        }

        /// <summary>
        /// Opens the file-type exclusion dialog over TransferDetail. It blocks only when the
        /// analysis has finished and found zero files; while an analysis is still running, the
        /// dialog opens anyway.
        /// </summary>
        private void HandleEditExcludedTypesListCommand(object param)
        {
            Logger.WriteAppLog($"[HandleEditExcludedTypesListCommand] >>>").Forget();

            if (!AnalysisRunning && TransferDetail.TotalFiles == 0)
            {
                Logger.WriteAppLog("[HandleEditExcludedTypesListCommand] nothing to show").Forget();

                DialogBox info = new DialogBox(DialogType.Info,
                    AppResources.NoFilesFound, AppResources.NoFileToTransfer, "OK", false, defaultResult: true);
                info.ShowDialog();
                return;
            }

            FileTypesExclusionDialog fileDialog = new FileTypesExclusionDialog(TransferDetail);
            fileDialog.ShowDialog();
            // Derived from the dialog's result. For example, two excluded types give a count of 2,
            // so this is true and an analytics event is sent; zero sends nothing.
            AnyFileTypeExcluded = TransferDetail.FileTypesToIgnoreForTransfer.Count > 0;
            if (AnyFileTypeExcluded)
            {
                TransferJobConfigViewModel configVM = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
                AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferConfirm.ExcludeTypes(configVM));
            }
        }

        /// <summary>
        /// Builds a Scheduled UploadJob from the current configuration, registers it with
        /// JobScheduler, and then either starts it at once or returns home, depending on
        /// IsJobAllowedNow.
        /// </summary>
        private async void HandleScheduleJobCommand(object param)
        {
            Logger.WriteAppLog("[HandleScheduleJobCommand] >>>").Forget();
            await CancelAnalysis();
            TransferJobConfigViewModel configVM = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            
            var selectedSchedule = configVM.SelectedSchedule;
            // The analysis is already cancelled at this point. The user gets an error and stays on
            // the summary screen with no job created.
            if (selectedSchedule == null)
            {
                DialogBox dialogBox = new DialogBox(DialogType.Error, AppResources.ErrorText, AppResources.NoScheduleSelected);
                dialogBox.ShowDialog();
                return;
            }

            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferConfirm.Schedule(configVM));
            // The token comes from a source that is created here and never stored, so this lookup
            // cannot be cancelled.
            var destPath = await UploadService.Uploader.GetDestinationPath(new CancellationTokenSource().Token);


            UploadJob uploadJob = new UploadJob(UploadJobType.Scheduled, configVM.MigrationType)
            {
                DestinationPathId = UploadService.Uploader.DestinationId,
                DestinationPath = destPath,
                SourceFolderList = UploadService.Uploader.SourceFolderList.ToList(),
                JobId = Guid.NewGuid().ToString(),
                SchedulerId = selectedSchedule.Id,
                ScheduleTime = DateTime.Now,
                UploadRootFolder = configVM.UploadRootFolder,
                TransferDetail = configVM.CurrentTransferDetail,
                ProvisionUsers = configVM.ProvisionUsers,
                CreateRootFolderForPermissionMigration = configVM.CreateRootFolderForPermissionMigration,
                RootFolderNameForPermissionMigration = configVM.RootFolderNameForPermissionMigration,
                AdCredentials = configVM.AdCredentials,
                AccountsNotPresentOnMeldarixList = configVM.SfUsersAndGroupsInfoProvider.AccountsNotPresentOnMeldarixList,
                IgnoreFilesModifiedOnSF = configVM.IgnoreFilesModifiedOnSF,
                UseLowerModifiedDate = configVM.UseLowerModifiedDate,
                UseUpperModifiedDate = configVM.UseUpperModifiedDate,
                UpperModifiedDate = configVM.UpperModifiedDate,
                LowerModifiedDate = configVM.LowerModifiedDate,
                MigrateOwnership = configVM.MigrateOwnership,
                MigrateUsersPermission = configVM.MigrateUsersPermission,
                MigrateGroupsPermission = configVM.MigrateGroupsPermission,
                MigrateMetadata = configVM.MigrateMetadata,
                IsRecurrentJob = configVM.IsRecurrentJob,
            };

            // The job is registered before the success dialog, so it exists even if the window is
            // closed at that prompt.
            JobScheduler.Current.AddUploadJob(uploadJob);

            DialogBox box = new DialogBox(DialogType.Success, AppResources.ScheduleSuccessTitle, AppResources.ScheduleSuccessMessage);
            box.ShowDialog();

            // true leads to a StartScheduledJobMessage for this job; false returns to the home
            // view and leaves the job with the scheduler.
            bool canJobRunNow = uploadJob.IsJobAllowedNow();
            Logger.WriteAppLog($"Job scheduled. canJobRunNow = {canJobRunNow}").Forget();
            if (canJobRunNow)
            {
                StartTheJob(uploadJob);
            }
            else
            {
                GoToHomeView();
            }
        }

        /// <summary>
        /// Entry point for the Summary state. It resets state, sets the header text, builds the
        /// buttons, loads the paths, publishes the view, runs the analysis and then, unless
        /// cancelled, the time estimate.
        /// </summary>
        private async Task ShowThisView()
        {
            Logger.WriteAppLog("[PremigrationSummarView.ShowThisView] >>>").Forget();
            Reset();
            
            TransferJobConfigViewModel transferJobConfigVM = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            transferJobConfigVM.Description = AppResources.ConfirmTransfer;
            transferJobConfigVM.SubDescription = string.Empty;

            ButtonInfo backInfo = new ButtonInfo
            {
                Text = AppResources.ButtonText_Back,
                Command = BackButtonCommand,
                ButtonStyle = ButtonStyle.Secondary
            };

            ButtonInfo transferInfo = null;

            // The primary button depends on the job type. DirectStart transfers immediately; every
            // other type goes through scheduling.
            if(transferJobConfigVM.JobType == UploadJobType.DirectStart)
            {
                transferInfo = new ButtonInfo
                {
                    Text = AppResources.Transfer_Files,
                    Command = TransferStartCommand,
                    ButtonStyle = ButtonStyle.Primary
                };
            }
            else
            {
                transferInfo = new ButtonInfo
                {
                    Text = AppResources.Schedule_Transfer,
                    Command = ScheduleJobCommand,
                    ButtonStyle = ButtonStyle.Primary
                };
            }
            

            var buttonsList = new List<ButtonInfo>();
            buttonsList.Add(backInfo);
            buttonsList.Add(transferInfo);
            
            // Cancel stops the analysis, resets, and goes home. GoToHomeView then also sends
            // PathSet with ClearOldData = true.
            ButtonInfo cancelInfo = new ButtonInfo
            {
                Text = AppResources.ButtonText_Cancel,
                Command = new DelegateCommand(async (param) =>
                {
                    await CancelAnalysis();
                    Reset();
                    GoToHomeView();
                }),
                ButtonStyle = ButtonStyle.Secondary,
            };
            buttonsList.Add(cancelInfo);

            // Must finish before UpdateChildViewModel, so the view first appears with
            // TransferDetail, paths and flags already set.
            await InitializeData();

            transferJobConfigVM.UpdateChildViewModel(this, buttonsList);

            // StartAnalysis handles its own errors, so this line returns normally after a success,
            // a cancellation or a failure.
            await StartAnalysis();
            // A Back, Cancel, Transfer or Schedule press during the analysis cancels the token,
            // and the speed test is then skipped.
            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                await CalculateExpectedTime();
            }
        }

        /// <summary>
        /// Creates the token for this visit and copies the migration type, the destination
        /// validity, the conflict-view flag and the source folders from the shared configuration.
        /// It then looks up the destination path.
        /// </summary>
        private async Task InitializeData()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            TransferJobConfigViewModel transferJobConfigVM =
                UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            TransferDetail = transferJobConfigVM.CurrentTransferDetail;
            MigrationType migrationType = transferJobConfigVM.MigrationType;
            MigrationType = migrationType.GetDescription();
            // Scheduler.MigrationType is qualified because the string property MigrationType hides
            // the enum name inside this class.
            IsDestinationValid = migrationType != Scheduler.MigrationType.WithOwnershipToPersonalFolders;

            AccountsGroupsConflictViewVisible =  (transferJobConfigVM.MigrationType == Scheduler.MigrationType.WithOwnershipToPersonalFolders);
            // Resets to the default before the analysis runs; StartAnalysis then sets the real
            // value.
            AccountsGroupsConflictExists = true;

            SourceFoldersList = UploadService.Uploader.SourceFolderList;

            if (!MultipleSourceFolderSelected)
            {
                // With exactly one folder, its display name is shown directly instead of the "view
                // source folders" link.
                SourcePath = UploadService.Uploader.SourceFolderList.First().DisplayName;
            }

            try
            {
                DestinationPath = await UploadService.Uploader.GetDestinationPath(_cancellationTokenSource.Token);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Logger.WriteAppLog("[PreMigrationSummary] failed to get destination path" + operationCanceledException.Message).Forget();
                DestinationPath = String.Empty;
            }
        }

        /// <summary>
        /// Sets AnalysisRunning for the whole run so CancelAnalysis can wait on it.
        /// Non-cancellation failures are logged and shown in an error dialog rather than rethrown.
        /// </summary>
        private async Task StartAnalysis()
        {

            try
            {
                AnalysisRunning = true;

                await PremigrationAnalysisHelper.RunAnalysis(TransferDetail, _cancellationTokenSource.Token);
                UpdateInaccessibleItemsView();
            }
            catch (Exception e)
            {
                await Logger.WriteAppLog("Error in loading data for file types. Exception: " + e);
                DialogBox errorDialogBox = new DialogBox(DialogType.Error, AppResources.ErrorText, AppResources.ErrorInFetchingListOfTypes);
                errorDialogBox.ShowDialog();
            }
            finally
            {
                // Clearing this flag is what releases CancelAnalysis's polling loop, so it must
                // stay in the finally block.
                AnalysisRunning = false;
                var config = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
                var permissionInfoProvider = config.SfUsersAndGroupsInfoProvider;
                // Evaluated even after a failure or cancellation, using whatever list the provider
                // holds at that moment.
                AccountsGroupsConflictExists = permissionInfoProvider.AccountsNotPresentOnMeldarixList.Count > 0;
            }
        }

        /// <summary>
        /// Sums inaccessible files and folders. For example, 3 files plus 1 folder gives 4 and
        /// shows the link; 0 hides it.
        /// </summary>
        private void UpdateInaccessibleItemsView()
        {
            NumberOfInaccessibleItems = TransferDetail.FilesNotAccessible.Count +
                                                            TransferDetail.FoldersNotAccessible.Count;
            InaccessibleItemsLinkVisible = NumberOfInaccessibleItems != 0;
        }

        /// <summary>
        /// Sets ExpectedTimeStr and the config's ExpectedTimeOfUpload. Totals at or below 20 MiB
        /// skip the speed test.
        /// </summary>
        private async Task CalculateExpectedTime()
        {
            TransferJobConfigViewModel jobConfigViewModel =
                UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            TimeSpan? expectedUploadTime = TimeSpan.Zero;

            string expTimeStr = AppResources.LessThanAMin;

            // 20 * 1024 * 1024 = 20,971,520 bytes. For example, 10 MiB gives false, so the text is
            // LessThanAMin and ExpectedTimeOfUpload stays TimeSpan.Zero.
            bool calculateExpTime = TransferDetail.TotalFileSize > 20 * 1024 * 1024;
            if (calculateExpTime)
            {
                CalculatingExpectedTime = true;
                expectedUploadTime = await GetEstimatedUploadTime();
                // A null estimate gives the "Could not calculate" text, and ExpectedTimeOfUpload
                // is set to null as well.
                expTimeStr = expectedUploadTime.HasValue ? expectedUploadTime.Value.ToTimeSpanString() : DefaultExpectedTimeStr;
            }
            CalculatingExpectedTime = false;
            ExpectedTimeStr = expTimeStr;
            jobConfigViewModel.ExpectedTimeOfUpload = expectedUploadTime;
        }

        /// <summary>
        /// Switches the main window to the home view, then resets this view model and clears the
        /// transfer configuration through GoBackToBrowseView.
        /// </summary>
        private void GoToHomeView()
        {
            Logger.WriteAppLog("[PreMigrationSummaryViewModel.GoToHomeView] >>>").Forget();
            _messagingService.SendMessage(new UpdateMainViewMessage { MainView = MainView.HomeView });
            GoBackToBrowseView();
        }

        private void GoBackToBrowseView()
        {
            Reset();
            _messagingService.SendMessage(new TransferConfigStateUpdateMessage
            {
                ClearOldData = true,
                TransferConfigState = TransferConfigState.PathSet
            });

        }

        /// <summary>
        /// Writes the backing fields directly, so no property-change notifications are raised;
        /// bound controls keep their displayed values until the properties are set again. It also
        /// gives the class a fresh token source.
        /// </summary>
        private void Reset()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _expectedTimeStr = string.Empty;
            _calculatingExpectedTime = false;
            _analysisRunning = false;
            _inaccessibleItemsLinkVisible = false;
            _anyFileTypeExcluded = false;
        }

        /// <summary>
        /// Creates and registers a direct upload job and marks it as the uploader's current job. It
        /// refuses if a job is already current, in which case it shows an error and goes home.
        /// </summary>
        private async void StartTransfer()
        {
            if (UploadService.Uploader.CurrentUploadJob != null)
            {
                await Logger.WriteAppLog($"[Summary.StartTransfer] another transfer already in progress");
                var dialog = new DialogBox(DialogType.Error, AppResources.ErrorText, AppResources.UploadJobAlreadyInProgress);
                dialog.ShowDialog();
                GoToHomeView();
                return;
            }

            var configVM = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            var destPath = await UploadService.Uploader.GetDestinationPath(new CancellationTokenSource().Token);

            // The scheduler creates the job from the type, the destination and the sources; every
            // other option is copied afterwards, one property at a time.
            UploadJob uploadJob = JobScheduler.Current.GetDirectUploadJob(
                configVM.MigrationType,
                UploadService.Uploader.DestinationId,
                destPath,
                UploadService.Uploader.SourceFolderList,
                configVM.CurrentTransferDetail);
            uploadJob.UploadRootFolder = configVM.UploadRootFolder;
            uploadJob.ProvisionUsers = configVM.ProvisionUsers;
            uploadJob.IgnoreFilesModifiedOnSF = configVM.IgnoreFilesModifiedOnSF;
            uploadJob.UseLowerModifiedDate = configVM.UseLowerModifiedDate;
            uploadJob.UseUpperModifiedDate = configVM.UseUpperModifiedDate;
            uploadJob.UpperModifiedDate = configVM.UpperModifiedDate;
            uploadJob.LowerModifiedDate = configVM.LowerModifiedDate;
            uploadJob.MigrateGroupsPermission = configVM.MigrateGroupsPermission;
            uploadJob.MigrateOwnership = configVM.MigrateOwnership;
            uploadJob.MigrateUsersPermission = configVM.MigrateUsersPermission;
            uploadJob.MigrateMetadata = configVM.MigrateMetadata;
            uploadJob.CreateRootFolderForPermissionMigration = configVM.CreateRootFolderForPermissionMigration;
            uploadJob.RootFolderNameForPermissionMigration = configVM.RootFolderNameForPermissionMigration;
            uploadJob.AdCredentials = configVM.AdCredentials;
            uploadJob.AccountsNotPresentOnMeldarixList = configVM.SfUsersAndGroupsInfoProvider.AccountsNotPresentOnMeldarixList;
            uploadJob.IsRecurrentJob = configVM.IsRecurrentJob;
            JobScheduler.Current.AddUploadJob(uploadJob);
            // Setting this after AddUploadJob is what makes a later StartTransfer call hit the
            // in-progress guard above.
            UploadService.Uploader.CurrentUploadJob = uploadJob;

            // The in-progress view's Back button runs GoBackToBrowseView, which clears the old
            // configuration data.
            _messagingService.SendMessage(new ShowUploadInProgressMessage
            {
                ParentViewModel = configVM,
                GoBackText = AppResources.ButtonText_Back,
                GoBackCommand = new DelegateCommand(
                    (param) =>
                    {
                        GoBackToBrowseView();
                    }
                )
            });
            _messagingService.SendMessage(new TransferProcessMessage(TransferProcessStatus.Started));
        }

        /// <summary>
        /// Hands the job to whichever receiver handles StartScheduledJobMessage; nothing here waits
        /// on the result.
        /// </summary>
        private void StartTheJob(UploadJob uploadJob)
        {
            _messagingService.SendMessage(new StartScheduledJobMessage
            {
                UploadJob = uploadJob
            });
        }

        private void ViewSourceFoldersCommandHandler(object param)
        {
            // Opens a read-only list of the selected folders; the remove button is hidden.
            SourceFoldersView sourceFoldersView = new SourceFoldersView(SourceFoldersList) { ShowRemoveButton = false };
            sourceFoldersView.ShowDialog();
        }


        private void OpenPermissionsFileCommandHandler(object param)
        {
            // The dialog receives the view's current token, so it shares cancellation with the
            // analysis of this visit.
            OldToNewAccountMapDialog sfPermissionsFileDialog = new OldToNewAccountMapDialog(_cancellationTokenSource.Token);
            sfPermissionsFileDialog.ShowDialog();
        }

        /// <summary>
        /// Returns the speed-test estimate for CurrentTransferDetail.TotalFileSize. Any exception,
        /// including cancellation, is logged and turns into null.
        /// </summary>
        private async Task<TimeSpan?> GetEstimatedUploadTime()
        {
            try
            {
                TransferJobConfigViewModel configVM =
                UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();

                Uri folderToUploadUri = await GetShareFolderUriForSpeedTest();
                // Checked between the two awaits so a cancel during the URI lookup skips the speed
                // test.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                long expectedUploadTimeInSeconds =
                    await SpeedTestHelper.GetExpectedUploadTimeInSeconds(configVM.CurrentTransferDetail.TotalFileSize, folderToUploadUri,
                        _cancellationTokenSource.Token);

                return TimeSpan.FromSeconds(expectedUploadTimeInSeconds);
            }
            catch (Exception e)
            {
                await Logger.WriteAppLog("Exception from GetExpectedUploadTimeInSeconds: {0}", e);
            }
            return null;
        }

        /// <summary>
        /// Picks the folder the speed test uploads to. The two ownership types use the destination
        /// folder's URI; every other type uses the url of the item returned by the API client's
        /// Items.Get() request.
        /// </summary>
        private async Task<Uri> GetShareFolderUriForSpeedTest()
        {
            TransferJobConfigViewModel configVM =
                UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();

            switch (configVM.MigrationType)
            {
                case Scheduler.MigrationType.WithOwnershipToPersonalFolders:
                case Scheduler.MigrationType.WithOwnershipToSharedFolders:
                    // Just use the destination folder
                    return UploadService.Uploader.RetrieveMeldaRixFolderUri(UploadService.Uploader.DestinationId);

                default:
                    // Uses the shared token, so a cancel also aborts this request, and
                    // GetEstimatedUploadTime then returns null.
                    var apiFolder = await UploadService.Uploader.ApiClient.Items.Get().ExecuteAsync(_cancellationTokenSource.Token);
                    return apiFolder.url;
            }
        }
    }
}
