/*
 * Runs one upload job at a time, from local source folders to a remote destination folder, and
 * decides afterwards whether the job was paused, cancelled, recurring, failed or complete. A
 * transfer begins when HandleShowUploadInProgressMessage stores the parent view model and calls
 * InitForTransfer to reset per-run state. A Started status message then reaches
 * ReceiveTransferProcessMessage, which calls StartUpload; that runs DoMigration, which checks
 * preconditions, arms an optional time-limit timer and runs one of two migration paths, all
 * sharing one cancellation token and one progress reporter. Progress reports fill Results on the
 * UI dispatcher, and WaitAllFiles polls those rows. After each run a one-shot timer asks
 * JobScheduler for the next due job.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Controls.ViewModels;
using Onboard.UI.Helpers;
using Onboard.UI.Pipes.Packets;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Models;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;
using MeldaRix.Sync.MigrationEngine.Extensions;
using Onboard.UI.Views;
using Onboard.Utils;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Unity;

using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace Onboard.UI.ViewModels
{
    /// <summary>
    /// Shared per-run state (the cancellation source, the cancel flags and the failure text) is
    /// written by the precondition and migration steps and read once by HandleJobCompletedOrPaused,
    /// so these steps must run in the order DoMigration gives them.
    /// </summary>
    public class UploadViewModel : ChildBaseViewModel
    {
        #region Members
        /// <summary>
        /// A job whose remaining allowed window is shorter than this many seconds is not started at
        /// all.
        /// </summary>
        private const int MinimumSecondsNeededForJob = 1;

        public TransferDetail TransferStatusModel { get; private set; }
        /// <summary>
        /// Replaced with a new instance by InitForTransfer on every run, so a cancelled source from
        /// an earlier run is never reused; the control panel and both migration paths receive the
        /// token of the current instance.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }
        /// <summary>
        /// Rows are inserted on the UI dispatcher and removed when their file completes;
        /// WaitAllFiles treats any row still Processing or Initializing as unfinished work.
        /// </summary>
        public ObservableCollection<FileUploadResult> Results { get; set; }

        private TransferButtonPanelViewModel _currentControlPanelViewModel;
        public TransferButtonPanelViewModel CurrentControlPanelViewModel
        {
            get { return _currentControlPanelViewModel; }
            set
            {
                _currentControlPanelViewModel = value;
                OnPropertyChanged("CurrentControlPanelViewModel");
            }
        }

        private BaseViewModel _currentProgressPanelViewModel;
        public BaseViewModel CurrentProgressPanelViewModel
        {
            get { return _currentProgressPanelViewModel; }
            set
            {
                _currentProgressPanelViewModel = value;
                OnPropertyChanged("CurrentProgressPanelViewModel");
            }
        }

        /// <summary>
        /// Set true by InitForTransfer and back to false at the end of StartUpload or on a
        /// Cancelled status message; while true, InitForTransfer returns early and
        /// StartScheduledJob ignores new scheduled jobs.
        /// </summary>
        public bool IsTransferInProgress { get; private set; }
        private ParentBaseViewModel ParentViewModel { get; set; }

        /// <summary>
        /// True only when the cancellation came from the user; it chooses between the Completed and
        /// Cancelled messages and stops the completion notification.
        /// </summary>
        bool _userCanceledJob = false;
        /// <summary>
        /// Marks a cancellation raised by this class, either by the time-limit timer or by a
        /// faulted analysis or transfer task, so HandleJobCompletedOrPaused does not treat it as a
        /// user cancel.
        /// </summary>
        bool _internalCancel = false;
        /// <summary>
        /// Upper bound on the rows kept in Results; see FileUploadProgressChanged for how the
        /// oldest row is dropped.
        /// </summary>
        private const int MaxResultsShown = 2000;
        /// <summary>
        /// Filled by a failed precondition or a caught exception; a non-blank value forces the
        /// Failed state even if the failure log is empty.
        /// </summary>
        private string _reasonForFailure = string.Empty;
        private string _actionRequiredAfterFailure = string.Empty;
        /// <summary>
        /// Comes from the shared uploader, so the pause state shown on the buttons is the
        /// uploader's pause state.
        /// </summary>
        private PauseTokenSource _pauseTokenSource;
        /// <summary>
        /// Each run gets a new reporter in InitForTransfer; the migration engines report to it and
        /// StartUpload subscribes FileUploadProgressChanged to it.
        /// </summary>
        private Progress<ProgressValue> _progressValueModel;

        /// <summary>
        /// Set on the dispatcher by the time-limit timer just before it cancels the run;
        /// HandleJobCompletedOrPaused reads it to take the pause path instead of the completion
        /// path.
        /// </summary>
        private bool _transferStoppedBecauseOfTimeConstraint = false;
        
        /// <summary>
        /// Built from the show-in-progress message and always added as the third button by
        /// UpdateButtons.
        /// </summary>
        ButtonInfo _gobackButtonInfo;
        #endregion

        #region Intialize
        public UploadViewModel(Services.MessagingService messagingService)
            : base(messagingService)
        {
            // Reads the pause source from the shared uploader, so that uploader must already exist
            // when this view model is built.
            _pauseTokenSource = UploadService.Uploader.PauseTokenSource;
            _progressValueModel = new Progress<ProgressValue>();
            Results = new ObservableCollection<FileUploadResult>();
            CancellationTokenSource = new System.Threading.CancellationTokenSource();

            // Four message types drive this class: status changes, scheduler start requests,
            // packets from another process, and requests to show the in-progress view, which set
            // ParentViewModel.
            Messenger.Default.Register<TransferProcessMessage>(this, ReceiveTransferProcessMessage);
            Messenger.Default.Register<Scheduler.StartScheduledJobMessage>(this, HandleStartScheduledJobMessage);            
            Messenger.Default.Register<PacketReceivedMessage>(this, HandlePacketReceivedMessage);
            Messenger.Default.Register<ShowUploadInProgressMessage>(this, HandleShowUploadInProgressMessage);            
        }
        #endregion
        #region Memthods

        private void ChangeCurrentProgressPanelViewModel(BaseViewModel viewModel)
        {
            CurrentProgressPanelViewModel = viewModel;
        }

        /// <summary>
        /// Prepares one run. It is called twice per run, once from
        /// HandleShowUploadInProgressMessage and again from StartUpload, and the
        /// IsTransferInProgress check makes the second call a no-op.
        /// </summary>
        private void InitForTransfer()
        {
            Logger.WriteAppLog($"[InitForTransfer] InProgress = {IsTransferInProgress} >>>").Forget();

            if (IsTransferInProgress)
            {
                return;
            }

            IsTransferInProgress = true;

            // Requires UploadService.Uploader.CurrentUploadJob to be set beforehand;
            // StartScheduledJob does this for scheduled jobs.
            UploadJob uploadJob = UploadService.Uploader.CurrentUploadJob;
            TransferStatusModel = uploadJob.TransferDetail;
            // Copies the existing detail of the job into TransferDetail before any counters are
            // reset below.
            TransferDetail.InitializeFromExistingDetails(TransferStatusModel);

            _reasonForFailure = string.Empty;
            _actionRequiredAfterFailure = string.Empty;

            _userCanceledJob = false;
            _internalCancel = false;

            // A job that already started, such as one resumed after a time-window pause, keeps its
            // counters; only a fresh job is reset.
            if (!uploadJob.HasStarted)
            {
                TransferStatusModel.Reset();
            }

            uploadJob.UploadJobState = UploadJobState.Running;

            if (Results.Count > 0)
            {
                Results.Clear();
            }

            // Per-transfer logs are keyed by LogFileNameKey and the first source folder, the same
            // pair HandleJobCompletedOrPaused later uses to find the failure log, so the source
            // list must not be empty.
            InitializeLogger(TransferStatusModel.LogFileNameKey, uploadJob.SourceFolderList.First());

            CancellationTokenSource = new CancellationTokenSource();
            _progressValueModel = new Progress<ProgressValue>();
            // The panel gets this run's cancellation source, so its cancel command cancels exactly
            // the token the migration engines observe.
            CurrentControlPanelViewModel = new TransferButtonPanelViewModel(CancellationTokenSource, _pauseTokenSource, _messagingService);

            ChangeCurrentProgressPanelViewModel(new InProgressPanelViewModel(uploadJob.SourceFolderList, uploadJob.DestinationPath, TransferStatusModel, _messagingService));
        }

        /// <summary>
        /// Announces the end of a non-recurring run: UploadDoneMessage first, then Completed or
        /// Cancelled depending on _userCanceledJob, and a feedback request only for jobs the user
        /// started directly.
        /// </summary>
        private void LoadTransferCompleteUI()
        {
            Logger.WriteAppLog(string.Format("[LoadTransferCompleteUI] IsCancelled = {0} >>>", _userCanceledJob));            

            _messagingService.SendMessage(new UploadDoneMessage { UploadJob = UploadService.Uploader.CurrentUploadJob });
            _messagingService.SendMessage(new TransferProcessMessage(!_userCanceledJob ? TransferProcessStatus.Completed : TransferProcessStatus.Cancelled));

            if (UploadService.Uploader.CurrentUploadJob.UploadJobType == UploadJobType.DirectStart)
            {
                _messagingService.SendMessage(new ShowFeedbackMessage { UserInitiated = false });
            }
        }
        /// <summary>
        /// Each progress report becomes a new row at the top of Results. The awaited BeginInvoke
        /// makes the insert run on the UI thread, which the bound observable collection needs.
        /// </summary>
        private async Task FileUploadProgressChanged(ProgressValue progressValue)
        {
            await Application.Current.Dispatcher.BeginInvoke(
            new Action(() =>
            {
                var uploadResult = new FileUploadResult
                {
                    Name = progressValue.FileName,
                    Path = progressValue.FilePath,
                    Progress = progressValue
                };

                // The row removes itself once its file finishes, again through the dispatcher,
                // because Completed may be raised off the UI thread.
                uploadResult.Progress.Completed += () =>
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                Results.Remove(uploadResult);
                            }));
                };

                Results.Insert(0, uploadResult);

                // With a limit of 2000, when an insert brings the count to 2000 the row at index
                // 1999, the oldest one, is dropped, so the list settles at 1999 rows.
                if (Results.Count == MaxResultsShown)
                {
                    Results.RemoveAt(MaxResultsShown - 1);
                }
            }));
        }
        /// <summary>
        /// Runs a whole transfer and clears the current job and the in-progress flag at the end,
        /// after DoMigration has already saved the outcome and scheduled the next check.
        /// </summary>
        private async Task StartUpload()
        {
            var job = UploadService.Uploader.CurrentUploadJob;
            Logger.WriteAppLog("[StartUpload] Job: " + job.ToLogString()).Forget();

            // This line reads TransferStatusModel before InitForTransfer is called below, so it
            // depends on an earlier InitForTransfer, done through
            // HandleShowUploadInProgressMessage, having set it for this job.
            string ignoredTypesList = TransferStatusModel.GetIgnoredTypesCommaSeparatedList();
            Logger.WriteAppLog("[StartUpload] ignored filed types: {0}", ignoredTypesList).Forget();

            this.InitForTransfer();

            // The handler is attached to the reporter that InitForTransfer created for this run,
            // so reports from the engines reach FileUploadProgressChanged.
            _progressValueModel.ProgressChanged += async (object sender, ProgressValue args) =>
           {
               await this.FileUploadProgressChanged(args);
           };

            await this.DoMigration(job);

            UploadService.Uploader.CurrentUploadJob = null;
            IsTransferInProgress = false;
        }

        /// <summary>
        /// Copies the job's list of accounts that are absent at the destination into the provider
        /// held by the container-resolved config view model, the same instance the migration
        /// configs read.
        /// </summary>
        private void SetUpAlternateAccountList()
        {
            var job = UploadService.Uploader.CurrentUploadJob;
            IUnityContainer unityContainer = UnityContainerProvider.Current.UnityContainer;
            TransferJobConfigViewModel configViewModel = unityContainer.Resolve<TransferJobConfigViewModel>();
            configViewModel.SfUsersAndGroupsInfoProvider.AccountsNotPresentOnMeldarixList = job.AccountsNotPresentOnMeldarixList;
        }

        /// <summary>
        /// Returns true without a connection attempt when the wrapper is already connected. With no
        /// stored credentials it writes a failure log and returns false; otherwise it connects with
        /// the stored domain, user and password, or with the parameterless overload when
        /// CurrentUser is set.
        /// </summary>
        private async Task<bool> ConnectToAd()
        {
            UploadJob job = UploadService.Uploader.CurrentUploadJob;

            IUnityContainer unityContainer = UnityContainerProvider.Current.UnityContainer;
            ActiveDirectoryWrapper source = unityContainer.Resolve<ActiveDirectoryWrapper>();
            AdCredentialsObject adCredentialsObject = job.AdCredentials;
            if (!source.IsConnectedToAD)
            {
                if (adCredentialsObject == null)
                {
                    await Logger.WriteFailureLog("Job : " + job.ToLogString() +
                        " could not successfully complete as we could not connect to Active Directory. Please re-create the job.");
                    return false;
                }
                if (!adCredentialsObject.CurrentUser)
                {
                    await source.ConnectToADAsync(adCredentialsObject.DomainName, adCredentialsObject.UserName, adCredentialsObject.GetPassword());
                }
                else
                {
                    await source.ConnectToADAsync();
                }

                // The result of the connection attempt is not checked again here; a failed attempt
                // only counts if ConnectToADAsync throws, which CheckForPreconditions catches.
                return true;
            }
            return true;
        }

        /// <summary>
        /// Wraps RunUploadJob so that the outcome handling always runs: cancellation is logged and
        /// treated as a normal end, any other exception is kept and turned into failure text, and
        /// the transfer clock is stopped either way.
        /// </summary>
        private async Task DoMigration(UploadJob currentUploadJob)
        {
            Exception exception = null;
            
            TransferStatusModel.StartTransfer();

            try
            {
                await RunUploadJob(currentUploadJob);
            }
            catch (OperationCanceledException)
            {
                // Cancellation leaves exception null and the failure text untouched, so the
                // outcome comes from the time-stop flag, _internalCancel and the failure log.
                await Logger.WriteInfoLog("[DoMigration] Transfer cancelled.");
            }
            catch (Exception ex)
            {
                // Kept so that HandleJobCompletedOrPaused can report the crash and show the error
                // dialog once the state has been saved.
                exception = ex;

                await Logger.WriteAppLog("[DoMigration] Transfer failed: {0}", ex);
                await Logger.WriteFailureLog("Transfer failed. Please restart. Reason: " + ex.Message);

                _reasonForFailure = string.Format(AppResources.GenericUploadErrorWithException, ex.Message);
                _actionRequiredAfterFailure = AppResources.GenericUploadErrorActionMessage;
            }
            finally
            {
                TransferStatusModel.StopTransfer();
            }


            // Runs after the finally block, so the transfer detail is already stopped when the
            // outcome is decided.
            await HandleJobCompletedOrPaused(currentUploadJob, exception);
        }

        private async Task RunUploadJob(UploadJob uploadJob)
        {
            // Reset before each lap, preconditions included, so a time stop from an earlier lap is
            // not taken as a pause for this one.
            _transferStoppedBecauseOfTimeConstraint = false;
            bool preconditionCheckStatus = await CheckForPreconditions(uploadJob);

            if (!preconditionCheckStatus)
            {
                Logger.WriteInfoLog("[RunUploadJob] Preconditions failed.").Forget();
                return;
            }

            // TimeSpan.MaxValue means the job has no time window; any other value is how long it
            // may still run from now.
            TimeSpan allowedDuration = uploadJob.GetDurationItCanRunForFromNow();
            await Logger.WriteInfoLog("[DoMigration] Allowed duration: {0}", allowedDuration);

            if (allowedDuration.TotalSeconds < MinimumSecondsNeededForJob)
            {
                await Logger.WriteInfoLog("[DoMigration] Allowed duration less than" +
                    string.Format(" {0} seconds, so not starting the transfer", MinimumSecondsNeededForJob));
                return;
            }

            Timer transferAllowedTimeTimer = null;
            if (allowedDuration != TimeSpan.MaxValue)
            {
                // Leaves a two-minute margin before the window closes. For example, a 30-minute
                // window gives a 28-minute timer, while a 90-second window gives 90000 − 120000 <
                // 0 ms, so the full 90 seconds are used instead.
                double timerDuration = allowedDuration.TotalMilliseconds - (TimeSpan.FromMinutes(2).TotalMilliseconds);

                if (timerDuration <= 0)
                {
                    timerDuration = allowedDuration.TotalMilliseconds;
                }

                await Logger.WriteInfoLog("[DoMigration] Final calculated allowed duration: {0}", TimeSpan.FromMilliseconds(timerDuration));

                // A one-shot timer, since AutoReset is false, that fires on a thread-pool thread.
                transferAllowedTimeTimer = new Timer(timerDuration);
                transferAllowedTimeTimer.AutoReset = false;
                // The handler disposes the timer and clears the captured variable, so the finally
                // block below finds null and skips its own cleanup.
                transferAllowedTimeTimer.Elapsed += (object sender, ElapsedEventArgs args) =>
                {
                    transferAllowedTimeTimer.Dispose();
                    transferAllowedTimeTimer = null;

                    // The flag is set before the cancel on the UI thread, so by the time the
                    // migration unwinds, HandleJobCompletedOrPaused sees a paused lap rather than
                    // a cancellation.
                    Application.Current.Dispatcher.Invoke(() =>
                   {
                       this._transferStoppedBecauseOfTimeConstraint = true;
                       HandleAllowedTimeForCurrentUploadJobOver();
                   });
                };
                transferAllowedTimeTimer.Start();
            }

            TransferStatusModel.StartTransfer(allowedDuration);

            try
            {
                // WithOwnershipToPersonalFolders is the only type that goes to the permission
                // path; DataOnly, WithOwnershipToSharedFolders and any other type go to
                // MigrateOnlyData.
                if (uploadJob.MigrationType != MigrationType.WithOwnershipToPersonalFolders)
                {
                    await this.MigrateOnlyData(uploadJob);
                }
                else
                {
                    await this.MigrateDataWithPermissions(uploadJob);
                }
            }
            finally
            {
                // Stopped however the lap ends, so it cannot cancel a later job.
                if (transferAllowedTimeTimer != null)
                {
                    transferAllowedTimeTimer.Stop();
                    transferAllowedTimeTimer.Dispose();
                    transferAllowedTimeTimer = null;
                }
            }
        }

        /// <summary>
        /// Ensures that the source directories are valid, validates the destination
        /// and connects to Active Directory when the job needs it
        /// </summary>
        private async Task<bool> CheckForPreconditions(UploadJob uploadJob)
        {
            //Validating the root directories of each source folder
            foreach (var source in uploadJob.SourceFolderList)
            {
                // Each source root must exist on disk; the first missing one stops the run and
                // sets the root-not-found failure text.
                if (!Directory.Exists(source.FullName))
                {
                    Logger.WriteFailureLog("Source folder " + source.DisplayName + "doesn't exist, please re-start the job").Forget();
                    _reasonForFailure = AppResources.RootFolderNotFoundError;
                    _actionRequiredAfterFailure = AppResources.RootFolderNotFoundErrorAction;
                    return false;
                }
            }

            // The destination root check is done only for DataOnly jobs; the other migration types
            // skip it and need Active Directory instead.
            if (uploadJob.MigrationType == MigrationType.DataOnly
                && !ValidateSfRoot(uploadJob.DestinationPathId))
            {
                Logger.WriteInfoLog("[CheckForPreconditions] ValidateSfRoot returned false and job is not to migrate users.").Forget();
                return false;
            }

            if (uploadJob.MigrationType != MigrationType.DataOnly)
            {
                try
                {
                    // A false result and a thrown exception both fail the precondition with the
                    // connection error text, and the exception message is appended when there is
                    // one.
                    bool isConnectedToAD = await ConnectToAd();
                    if (!isConnectedToAD)
                    {
                        _reasonForFailure = AppResources.ConnectionToADError;
                        _actionRequiredAfterFailure = AppResources.ConnectionToADErrorAction;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteInfoLog("[CheckForPreconditions] Could not connect to active directory: " + string.Format("{0}", ex)).Forget();
                    Logger.WriteFailureLog("Could not connect to active directory: " + ex.Message).Forget();
                    _reasonForFailure = AppResources.ConnectionToADError + " : " + ex.Message;
                    _actionRequiredAfterFailure = AppResources.ConnectionToADErrorAction;
                    return false;
                }
                // Copies the job's list of accounts missing on MeldaRix into the shared config
                // view model, which the migration engines read.
                SetUpAlternateAccountList();
            }

            return true;
        }

        /// <summary>
        /// Called on the dispatcher by the time-limit timer. It cancels the run as an internal
        /// cancel, so the work stops and the lap is later treated as paused rather than cancelled
        /// by the user.
        /// </summary>
        private void HandleAllowedTimeForCurrentUploadJobOver()
        {
            Logger.WriteInfoLog("[HandleAllowedTimeForCurrentUploadJobOver] >>>");

            _internalCancel = true;
            this.CancellationTokenSource.Cancel();

            Logger.WriteInfoLog("[HandleAllowedTimeForCurrentUploadJobOver] Cancelled the job to pause the current lap.");
        }

        /// <summary>
        /// Decides the outcome of a lap. The first branch handles a time-window stop; otherwise the
        /// job becomes Cancelled, Recurring, Failed or Complete, in that priority, is saved, and
        /// the matching UI is shown.
        /// </summary>
        private async Task HandleJobCompletedOrPaused(UploadJob currentUploadJob, Exception exception)
        {
            // Read once and used for the whole method; RunUploadJob resets it before the next lap.
            bool paused = _transferStoppedBecauseOfTimeConstraint;
            await Logger.WriteAppLog("{0} the job.", paused ? "Pausing" : "Completing");
            await Logger.CloseTransferLogs();

            if (paused)
            {
                // The paused job goes back to the scheduler and its detail is paused, so the next
                // lap resumes instead of resetting counters, since HasStarted is then true in
                // InitForTransfer.
                JobScheduler.Current.PauseUploadJob(currentUploadJob);
                currentUploadJob.TransferDetail.PauseTransfer();

                // Go back to the home view.
                Logger.WriteAppLog("[HandleJobCompletedOrPaused] after pausing the job, showing home view").Forget();
                _messagingService.SendMessage(new UpdateMainViewMessage { MainView = MainView.HomeView });
            }
            else
            {
                // The failure log is found by the same key and first source folder name that
                // InitializeLogger used for this run.
                string logFilePath = Logger.GetFailureLogFilePath(TransferStatusModel.LogFileNameKey, currentUploadJob.SourceFolderList.First().Name);
                currentUploadJob.ReasonForFailure = string.Empty;
                currentUploadJob.ActionToTakeAfterFailure = string.Empty;

                // Only a cancel that this class did not raise counts as a user cancel. A time stop
                // never reaches here, and a faulted task sets _internalCancel, so it falls through
                // to the checks below.
                if (CancellationTokenSource.Token.IsCancellationRequested && !_internalCancel)
                {
                    _userCanceledJob = true;
                    currentUploadJob.UploadJobState = UploadJobState.Cancelled;
                }
                else if (currentUploadJob.IsRecurrentJob)
                {
                    // A recurring job is never marked Failed or Complete here, even if it logged
                    // failures; it is paused for its next run.
                    currentUploadJob.UploadJobState = UploadJobState.Recurring;
                    currentUploadJob.TransferDetail.PauseTransfer();
                }
                else if (FileFolderHelper.FileHasContent(logFilePath) || !string.IsNullOrWhiteSpace(_reasonForFailure))
                {
                    //this block implies there was an error that would have caused a mismatch between the server and the files on disk.
                    if (string.IsNullOrWhiteSpace(_reasonForFailure))
                    {
                        _reasonForFailure = AppResources.GenericUploadErrorMessage;
                        _actionRequiredAfterFailure = AppResources.GenericUploadErrorActionMessage;
                    }

                    // Example: a run whose failure log has content but no recorded reason becomes
                    // Failed with the generic error message and action text.
                    currentUploadJob.UploadJobState = UploadJobState.Failed;
                    currentUploadJob.ReasonForFailure = _reasonForFailure;
                    currentUploadJob.ActionToTakeAfterFailure = _actionRequiredAfterFailure;
                }
                else
                {
                    currentUploadJob.UploadJobState = UploadJobState.Complete;
                }

                Logger.WriteAppLog("Reason: " + currentUploadJob.ReasonForFailure + ", action: " + currentUploadJob.ActionToTakeAfterFailure).Forget();
                // Saves the scheduler state after the job fields are set and before any UI is
                // shown.
                JobScheduler.Current.Save();

                // Recurring jobs go straight back to the home view; other jobs get the completion
                // messages from LoadTransferCompleteUI.
                if (currentUploadJob.IsRecurrentJob)
                {
                    Logger.WriteAppLog("[HandleJobCompletedOrPaused] recurrent job, showing home view").Forget();
                    _messagingService.SendMessage(new UpdateMainViewMessage { MainView = MainView.HomeView });
                }
                else
                {
                    LoadTransferCompleteUI();
                }

                // An exception kept by DoMigration is reported and, when the app was not
                // auto-started, shown in a modal error dialog; without one, a tray notification is
                // shown unless the user cancelled.
                if (exception != null)
                {
                    await Logger.WriteAppLog("Reporting exception that occurred during the transfer. This exception will not crash the app");

                    try
                    {
                        // A failure while reporting is only logged, so it cannot break the outcome
                        // handling.
                        ReportIssueHelper.ReportCrash(exception);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteAppLog(string.Format("Error in reporting crash: {0}", ex)).Forget();
                    }

                    //Showing the dialog if app is not auto started
                    //If app is auto started, after showing the notification to user, the app will exit, so no need to show dialog box
                    if (!Globals.IsAppAutoStarted)
                    {
                        DialogBox dialog = new DialogBox(
                          DialogType.Error,
                          AppResources.TransferFailed,
                          AppResources.GenericUploadErrorMessage + "\n" + AppResources.GenericUploadErrorActionMessage,
                          "OK", false, null, defaultResult: true);
                        dialog.ShowDialog();
                    }
                }
                else if (!_userCanceledJob)
                {
                    //Show completion notification only when the job was not cancelled by the user
                    ShowJobCompletionNotification(currentUploadJob);
                }
            }

            // Always re-arms the scheduler check, whether the lap ended or was paused.
            StartNewScheduledJobCheck();
        }

        private void ShowJobCompletionNotification(UploadJob uploadJob)
        {
            var sourceFolders = uploadJob.SourceFolderList;

            // Only the last segment of the destination path is shown.
            string destinationFolder = Path.GetFileName(uploadJob.DestinationPath);

            string sourceFolder = string.Join(", ", sourceFolders);

            // The message template depends on whether the user started the job directly or the
            // scheduler started it; both take the joined source folders and the destination name.
            string subText = (uploadJob.UploadJobType == UploadJobType.DirectStart) ?
                String.Format(AppResources.TransferCompleted, sourceFolder, destinationFolder) :
                String.Format(AppResources.ScheduledTransferCompleted, sourceFolder, destinationFolder);

            _messagingService.SendMessage(new ShowTrayNotificationMessage()
            {
                Title = "MeldaRix Migration Tool",
                SubText = subText
            });
        }

        /// <summary>
        /// Builds two engines over the same source folders, destination, token, transfer detail and
        /// date filters, an analyzer and a sync object, and runs them side by side. It then waits
        /// for every visible file row to finish.
        /// </summary>
        private async Task MigrateOnlyData(UploadJob currentUploadJob)
        {
            Logger.WriteInfoLog("[MigrateOnlyData] >>>").Forget();

            var apiClient = UploadService.Uploader.ApiClient;
            // The destination folder URI is resolved from the job's stored destination id through
            // the shared uploader.
            var destinationFolderUrl = UploadService.Uploader.RetrieveMeldaRixFolderUri(currentUploadJob.DestinationPathId);

            TransferDetail tranferDetail = currentUploadJob.TransferDetail;

            var sourceFolderList = currentUploadJob.SourceFolderList;

            IUnityContainer unityContainer = UnityContainerProvider.Current.UnityContainer;
            TransferJobConfigViewModel configViewModel = unityContainer.Resolve<TransferJobConfigViewModel>();

            // The analyzer never adds missing accounts to the map here, and it reads the provider
            // that SetUpAlternateAccountList may have filled.
            var migrationAnalyzer = new MigrationAnalyzer(new PreAnalysisConfig
            {
                CancellationToken = CancellationTokenSource.Token,
                RootDirectoryList = sourceFolderList,
                SourceFolderInsideSFRoot = currentUploadJob.UploadRootFolder,
                MeldaRixClient = apiClient,
                TransferDetail = tranferDetail,
                MeldaRixFolderUri = destinationFolderUrl,
                FilesDiffOnly = false,
                IgnoreFilesModifiedOnSF = currentUploadJob.IgnoreFilesModifiedOnSF,
                GenerateMissingSfAccountsMap = false, //in Onboard, when we transfer files and data, we do not create new sf accounts
                SfUsersAndGroupsInfoProvider = configViewModel.SfUsersAndGroupsInfoProvider,
                UseUpperModifiedDate = currentUploadJob.UseUpperModifiedDate,
                UseLowerModifiedDate = currentUploadJob.UseLowerModifiedDate,
                UpperModifiedDate = currentUploadJob.UpperModifiedDate,
                LowerModifiedDate = currentUploadJob.LowerModifiedDate,
            });

            var syncConfig = new SyncConfig
            {
                SourceFolderList = sourceFolderList,
                MeldaRixRoot = destinationFolderUrl,
                CreateSourceFolderOnSF = currentUploadJob.UploadRootFolder,
                IgnoreFilesModifiedOnSF = currentUploadJob.IgnoreFilesModifiedOnSF,
                UseUpperModifiedDate = currentUploadJob.UseUpperModifiedDate,
                UseLowerModifiedDate = currentUploadJob.UseLowerModifiedDate,
                UpperModifiedDate = currentUploadJob.UpperModifiedDate,
                LowerModifiedDate = currentUploadJob.LowerModifiedDate,
                MigrateMetadata = currentUploadJob.MigrateMetadata
            };
            // Part sizes, timeout and thread count come from Config rather than from the job.
            var uploaderConfiguration = new UploaderConfiguration
            {
                HttpTimeoutMS = Config.HttpTimeoutMS,
                InitialPartSizeBytes = Config.InitialUploaderPartSizeBytes,
                MaxPartSizeBytes = Config.MaxUploaderPartSizeBytes,
                NumberOfThreads = Config.NumUploaderThreads
            };

            // Progress from the sync goes to this run's reporter, which adds rows to Results
            // through FileUploadProgressChanged.
            var migrateTask = new MeldaRixSync(MeldaRixSync.ToolType.OnPrem, apiClient, syncConfig, CancellationTokenSource.Token,
                tranferDetail, progressBarWorker: _progressValueModel, foldersOnly: Config.FoldersOnly, uploaderConfiguration: uploaderConfiguration);

            // Shared-folder jobs pass the ownership and permission flags to the sync; every other
            // type handled here syncs into the current user's folder.
            if (currentUploadJob.MigrationType == MigrationType.WithOwnershipToSharedFolders)
            {
                Task analysisTask = migrationAnalyzer.AnalyzeFileSystem();
                Task transferTask = migrateTask.SyncDataAndPermissionsToSharedFolder(
                    currentUploadJob.MigrateOwnership,
                    currentUploadJob.MigrateUsersPermission,
                    currentUploadJob.MigrateGroupsPermission);
                await WaitForAnalysisAndTransferTask(analysisTask, transferTask);
            }
            else
            {
                Task analysisTask = migrationAnalyzer.AnalyzeFileSystem();
                Task transferTask = migrateTask.SyncDataToCurrentUserFolder();
                await WaitForAnalysisAndTransferTask(analysisTask, transferTask);
            }

            await Logger.WriteInfoLog("[MigrateOnlyData] waiting for all files to complete");
            // Lets files that are still uploading finish before the run is treated as over; a
            // cancellation ends this wait early.
            await WaitAllFiles();
            await Logger.WriteInfoLog("[MigrateOnlyData] Wait for all files over.");
        }

        /// <summary>
        /// Waits for both tasks. If either has faulted when the first one ends, the other is
        /// cancelled through the shared token, so a failed analysis does not leave the transfer
        /// running alone. Awaiting WhenAll then rethrows a task's exception to DoMigration.
        /// </summary>
        private async Task WaitForAnalysisAndTransferTask(Task analysisTask, Task transferTask)
        {
            try
            {
                // WhenAny returns the first task to end without rethrowing its fault; the faults
                // are checked right below.
                await Task.WhenAny(analysisTask, transferTask);
            }
            catch {}

            if (analysisTask.IsFaulted || transferTask.IsFaulted)
            {
                _internalCancel = true;
                CancellationTokenSource.Cancel();
            }

            //Make sure the metod returns only when all tasks are completed/cancelled/faulted.
            await Task.WhenAll(analysisTask, transferTask);
        }

        private async Task<bool> AnalyzeFileSystem(MigrationAnalyzer migrationAnalyzer)
        {
            try
            {
                await migrationAnalyzer.AnalyzeFileSystem();
                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteInfoLog($"Analysis failed: {ex}").Forget();
                return false;
            }
        }

        /// <summary>
        /// Runs the permission migration with job flags plus settings taken from the shared config
        /// view model, such as the optional root folder and its name. It then waits for every file
        /// row to finish.
        /// </summary>
        private async Task MigrateDataWithPermissions(UploadJob currentJob)
        {
            IUnityContainer unityContainer = UnityContainerProvider.Current.UnityContainer;
            TransferJobConfigViewModel configViewModel = unityContainer.Resolve<TransferJobConfigViewModel>();

            var migrateTask = new SyncToIndividuals(new SyncToIndividualConfig
            {
                CancellationToken = CancellationTokenSource.Token,
                MigrateMetaData= currentJob.MigrateMetadata,
                CreateRootFolderForPermissionMigration = configViewModel.CreateRootFolderForPermissionMigration,
                RootFolderNameForPermissionMigration = configViewModel.RootFolderNameForPermissionMigration,
                MigrateOwnership = currentJob.MigrateOwnership,
                MigrateGroupsPermission = currentJob.MigrateGroupsPermission,
                MigrateUsersPermission = currentJob.MigrateUsersPermission,
                ProgressBarWorker = _progressValueModel,
                ProvisionUsers = currentJob.ProvisionUsers,
                MeldaRixClient = UploadService.Uploader.ApiClient,
                TransferDetail = currentJob.TransferDetail,
                IgnoreFilesModifiedOnSF = currentJob.IgnoreFilesModifiedOnSF,
                SourceFolderList = currentJob.SourceFolderList,
                SfUsersAndGroupsInfoProvider = configViewModel.SfUsersAndGroupsInfoProvider,
                UseLowerModifiedDate = currentJob.UseLowerModifiedDate,
                UseUpperModifiedDate = currentJob.UseUpperModifiedDate,
                UpperModifiedDate = currentJob.UpperModifiedDate,
                LowerModifiedDate = currentJob.LowerModifiedDate
            });

            // The account list that this engine's provider holds was set by
            // SetUpAlternateAccountList during the preconditions, which always run for this
            // migration type.
            await migrateTask.MigratePermissions();
            await WaitAllFiles();
        }

        /// <summary>
        /// Called from a timer thread, so all of the work is marshalled to the dispatcher.
        /// </summary>
        private void StartIfScheduledJobCanRunNow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                UploadJob scheduledJob = JobScheduler.Current.GetUploadJobToRunNow();

                if (scheduledJob == null)
                {
                    // A hidden main window is taken to mean a scheduler launch with nothing left
                    // to do, so the app logs, closes the app log and shuts down.
                    if (!Application.Current.MainWindow.IsVisible)
                    {
                        //The app was started by scheduler for a job, and right now no jobs to run, so closing the app
                        Logger.WriteAppLog("[StartIfScheduledJobCanRunNow] No job to run, so closing the app").Wait();
                        Logger.CloseAppLog();                        
                        Application.Current.Shutdown();
                    }
                    return;
                }

                // A recurring job that ran too recently is not started; another one-shot check is
                // armed instead.
                if (ShouldWait(scheduledJob))
                { // This recurrent job ran too recently. Wait and schedule another run, instead of running again.
                    StartNewScheduledJobCheck();
                    return;
                }

                StartScheduledJob(scheduledJob);
            });
        }

        private bool ShouldWait(UploadJob uploadJobToRunNow)
        {
            return uploadJobToRunNow.IsRecurrentJob && RanRecently();
        }

        /// <summary>
        /// Compares the time since the scheduler's latest upload job with
        /// Config.RecurringJobDelayInMs. For example, with a 10-minute delay and a last job 4
        /// minutes ago, 4 &lt; 10 gives true.
        /// </summary>
        private bool RanRecently()
        {
            TimeSpan delay = TimeSpan.FromMilliseconds(Config.RecurringJobDelayInMs);
            TimeSpan timeSinceLastJob = DateTime.Now - JobScheduler.Current.GetLatestUploadJobTime();
            return timeSinceLastJob < delay;
        }

        private void StartNewScheduledJobCheck()
        {
            // Each call creates a separate one-shot timer of Config.JobIntervalInMs; repeated
            // checking happens only because the completion path and the wait path call this method
            // again.
            var timer = new Timer(Config.JobIntervalInMs);
            timer.AutoReset = false; /* only to check 1 time */
            timer.Elapsed += (object sender, ElapsedEventArgs args) =>
            {
                StartIfScheduledJobCanRunNow();
            };
            timer.Start();
        }

        /// <summary>
        /// Polls Results every 100 ms until no row is Processing or Initializing. Cancellation
        /// throws inside the loop and is swallowed, so callers see a normal return either way.
        /// </summary>
        private async Task WaitAllFiles()
        {
            Logger.WriteInfoLog("[WaitAllFiles] >>>").Forget();

            try
            {
                while (Results.Any(
                        r =>
                            r.Progress.FileState == ProgressValue.State.Processing ||
                            r.Progress.FileState == ProgressValue.State.Initializing))
                {
                    await Task.Delay(100);
                    CancellationTokenSource.Token.ThrowIfCancellationRequested();
                }
            }
            catch
            { }

            Logger.WriteInfoLog("[WaitAllFiles] <<<").Forget();
        }

        /// <summary>
        /// Checks if path is valid, if the path is not valid, then it shows the message for warning accordingly.
        /// </summary>
        private bool ValidateSfRoot(string destinationId)
        {
            // An invalid root ends the run unless the user, in an interactive session, answers yes
            // to the warning. An auto-started app has no dialog and only writes a failure log.
            if (CheckMeldaRixPathValidity(destinationId))
            {
                return true;
            }
            else
            {
                if (!Globals.IsAppAutoStarted)
                {
                    var dialog = new DialogBox(
                           DialogType.Warning,
                           AppResources.WarningText,
                           AppResources.FilesCannotBePlacedInRootOfSFProceed,
                          AppResources.YesText, true, AppResources.NoText, defaultResult: true);
                    var result = dialog.ShowDialog();
                    if (result == true)
                        return true;
                }
                else
                {
                    Logger.WriteFailureLog("Files cannot be placed at the root of 'Shared Folders'. Please choose different destination and restart the job").Forget();
                }

                // Reached on a "No" answer, on a closed dialog or in an auto-started app; the
                // failure text makes the job end as Failed.
                this._reasonForFailure = AppResources.SharedFolderAsRootError;
                this._actionRequiredAfterFailure = AppResources.SharedFolderAsRootErrorAction;
                return false;
            }
        }

        private bool CheckMeldaRixPathValidity(string destinationId)
        {
            // A null or blank id is invalid, and so is "allshared" in any letter case; any other
            // id passes.
            if (!string.IsNullOrWhiteSpace(destinationId)
                && !destinationId.Equals("allshared", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Requires ParentViewModel, which HandleShowUploadInProgressMessage sets, because every
        /// case writes to it. As an async void handler, a Started message keeps this call running
        /// until the whole upload has finished.
        /// </summary>
        private async void ReceiveTransferProcessMessage(TransferProcessMessage action)
        {
            ParentViewModel.SubDescription = string.Empty;
            switch (action.TransferProcessStatus)
            {
                case TransferProcessStatus.Started:
                    _userCanceledJob = false;
                    ParentViewModel.Description = AppResources.Upload_Short_Description_Transferring;
                    await this.StartUpload();
                    break;

                case TransferProcessStatus.Cancelled:
                    ParentViewModel.Description = AppResources.Upload_Short_Description_Transfer_Cancelled;
                    // Clears the in-progress flag as soon as the cancellation is announced.
                    this.IsTransferInProgress = false;
                    AnalyticsService.SendTrackEvent(AnalyticsService.Events.Transferring.Cancel);
                    break;

                case TransferProcessStatus.Paused:
                    ParentViewModel.Description = AppResources.Upload_Short_Description_Transfer_Paused;
                    // Only the pause button label changes; the pause itself is driven through the
                    // shared pause source.
                    UpdateButtons(paused: true);
                    AnalyticsService.SendTrackEvent(AnalyticsService.Events.Transferring.Pause);
                    break;

                case TransferProcessStatus.Resumed:
                    ParentViewModel.Description = AppResources.Upload_Short_Description_Transferring;
                    UpdateButtons(paused: false);
                    AnalyticsService.SendTrackEvent(AnalyticsService.Events.Transferring.Resume);
                    break;
            }
        }

        /// <summary>
        /// Only scheduler-argument packets that carry arguments start anything; the job to run is
        /// then asked from JobScheduler, not taken from the packet.
        /// </summary>
        private void HandlePacketReceivedMessage(PacketReceivedMessage message)
        {
            Logger.WriteAppLog("[HandlePacketReceivedMessage] >>>");
            IPacket packet = message.Packet;
            if (packet.PacketType != PacketType.SchedulerArg)
            {
                return;
            }
            SchedulerArguments schedulerArgsToRun = (packet as SchedulerArgumentsPacket).SchedulerArguments;

            if (schedulerArgsToRun == null)
            {
                return;
            }

            Logger.WriteAppLog("[HandlePacketReceivedMessage] Got call for scheduler with id: " + schedulerArgsToRun.SchedulerId);

            // Invoked synchronously on the dispatcher, because starting a job touches UI-bound
            // state.
            Application.Current.Dispatcher.Invoke(() =>
            {
                StartJobIfScheduled();
            });
        }

        private void StartJobIfScheduled()
        {
            UploadJob jobToRunFromScheduler = JobScheduler.Current.GetUploadJobToRunNow();

            if (jobToRunFromScheduler == null)
            {
                Logger.WriteAppLog("[StartJobIfScheduled] No Job to run now.");
                return;
            }
            Logger.WriteAppLog("[StartJobIfScheduled] Found a job to run now: " + jobToRunFromScheduler.ToLogString());
            StartScheduledJob(jobToRunFromScheduler);
        }

        /// <summary>
        /// Does nothing while the uploader is not configured, when the job is null or while another
        /// transfer is running. Otherwise it makes the job current, prepares the in-progress view,
        /// which calls InitForTransfer, and then sends a Started status that
        /// ReceiveTransferProcessMessage handles by calling StartUpload.
        /// </summary>
        private void StartScheduledJob(UploadJob uploadJob)
        {
            if (!UploadService.Uploader.IsConfigured)
            {
                Logger.WriteAppLog("[StartScheduledJob] SF Client is not configured. so cannot run the job");
                return;
            }

            if (uploadJob == null)
            {
                return;
            }

            if (IsTransferInProgress)
            {
                Logger.WriteAppLog("[StartScheduledJob] Another transfer in progress, ignoring the scheduled job.");
                return;
            }

            // Must be set before HandleShowUploadInProgressMessage below, because InitForTransfer
            // reads the current job.
            UploadService.Uploader.CurrentUploadJob = uploadJob;

            TransferJobConfigViewModel configViewModel = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            // The container-resolved config view model becomes the parent, and its back button
            // returns to the browse view.
            HandleShowUploadInProgressMessage(new ShowUploadInProgressMessage
            {
                ParentViewModel = configViewModel,
                GoBackText = AppResources.ButtonText_Back,
                GoBackCommand = new DelegateCommand(param =>
                {
                    GoBackToBrowseView();
                })
            });
            _messagingService.SendMessage(new TransferProcessMessage(TransferProcessStatus.Started));
        }

        /// <summary>
        /// Asks the config screen to clear its old data and return to the path-set state.
        /// </summary>
        private void GoBackToBrowseView()
        {
            _messagingService.SendMessage(new TransferConfigStateUpdateMessage
            {
                ClearOldData = true,
                TransferConfigState = TransferConfigState.PathSet
            });
        }

        private void HandleStartScheduledJobMessage(StartScheduledJobMessage message)
        {
            StartScheduledJob(message.UploadJob);
        }

        /// <summary>
        /// Sets the parent view model that created this object and re-initializes the transfer
        /// </summary>
        private void HandleShowUploadInProgressMessage(ShowUploadInProgressMessage message)
        {
            // Any exception, including one from InitForTransfer, is only logged; the buttons are
            // then not updated.
            try
            {
                // Assigned first, since UpdateButtons and the status handler both write to the
                // parent.
                ParentViewModel = message.ParentViewModel;
                InitForTransfer();

                _gobackButtonInfo = new ButtonInfo
                {
                    ButtonStyle = ButtonStyle.Primary,
                    Command = message.GoBackCommand,
                    Text = message.GoBackText
                };

                // The initial label follows the shared pause state, so a view shown for a paused
                // transfer offers resume.
                UpdateButtons(paused: _pauseTokenSource.IsPaused);
            }
            catch (Exception ex)
            {
                Logger.WriteAppLog("Error in handling ShowUploadInProgress message. Possibly due to exception thrown during Initializing the transfer. Exception: " + ex + "").Forget();
            }
        }

        /// <summary>
        /// Builds three buttons in a fixed order: pause or resume, cancel, and go back. It needs
        /// CurrentControlPanelViewModel from InitForTransfer and a ParentViewModel to receive them.
        /// </summary>
        private void UpdateButtons(bool paused)
        {
            List<ButtonInfo> buttonData = new List<ButtonInfo>();
            buttonData.Add(new ButtonInfo
            {
                Text = paused ? AppResources.Transfer_Panel_Is_Paused : AppResources.Transfer_Panel_Is_Not_Paused,
                Command = CurrentControlPanelViewModel.PauseTransferCommand,
                ButtonStyle = ButtonStyle.Secondary
            });
            buttonData.Add(new ButtonInfo
            {
                Text = AppResources.Cancel,
                Command = CurrentControlPanelViewModel.CancelTransferCommand,
                ButtonStyle = ButtonStyle.Secondary
            });
            buttonData.Add(_gobackButtonInfo);

            ParentViewModel.UpdateChildViewModel(this, buttonData);
        }

        /// <summary>
        /// The transfer logger is keyed by the transfer key and the folder name;
        /// HandleJobCompletedOrPaused uses the same pair to locate the failure log.
        /// </summary>
        private void InitializeLogger(string transferKey, ISourceFolder folder)
        {
            Logger.InitializeTransferLogger(transferKey, folder.Name);
        }
        #endregion
    }
}
