/*
 * Runs the parent screen of the new-transfer flow: it holds the transfer settings that the child
 * screens fill in, answers login, logout and navigation messages, and starts scheduled upload
 * jobs. On login it rebuilds the users-and-groups provider, runs a one-time cleanup of
 * permission-migration data on a worker thread, and then asks the scheduler for a job due now.
 * Kill-switch events from the governor set ErrorMessage, and the text depends on whether the
 * active child is the upload screen. Child view models are created in the constructor so they can
 * hear the state messages sent later by ShowInitialView.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Models;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.Views;
using Onboard.Utils;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Api.Client;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using Unity;
using Unity.Lifetime;

namespace Onboard.UI.ViewModels
{
    public class TransferJobConfigViewModel : ParentBaseViewModel
    {
        /// <summary>
        /// Cached from the shared singleton; if TransferDetail.ResetInstance is called anywhere
        /// other than ResetTransferDetailInstance, this field still points to the old instance.
        /// </summary>
        private TransferDetail _transferDetail = TransferDetail.GetInstance();
        private string _errorMessage;

        /// <summary>
        /// Whenever the child view changes, the kill-switch text is worked out again, because
        /// SetKillSwitchErrorIfAny picks its wording from the current child type.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals("ChildViewModel"))
            {
                SetKillSwitchErrorIfAny(Governor.KillSwitchRaised);
            }
        }

        #region Public properties

        public List<string> InaccessibleFilesList { get; set; }
        public List<string> InaccessibleFoldersList { get; set; }
        public List<string> ExcludedFileTypes { get; set; }

        public TimeSpan? ExpectedTimeOfUpload { get; set; }
        public UploadJobType JobType { get; set; }
        public ScheduleInfo SelectedSchedule { get; set; }
        public bool UploadRootFolder { get; set; }
        public MigrationType MigrationType { get; set; }
        public bool ProvisionUsers { get; set; }
        public bool MigrateOwnership { get; set; }
        public bool MigrateUsersPermission { get; set; }
        public bool MigrateGroupsPermission { get; set; }
        public bool MigrateMetadata { get; set; }
        public string PermissionDataFileName { get; set; }
        public bool CreateRootFolderForPermissionMigration { get; set; }
        public string RootFolderNameForPermissionMigration { get; set; }
        public bool IgnoreFilesModifiedOnSF { get; set; }
        public bool UseUpperModifiedDate { get; set; }
        public bool UseLowerModifiedDate { get; set; }
        public DateTime LowerModifiedDate { get; set; }
        public DateTime UpperModifiedDate { get; set; }
        public bool IsRecurrentJob { get; set; }

        /// <summary>
        /// Contains the list of SF users and groups for SF account
        /// </summary>
        public SfUsersAndGroupsInfoProvider SfUsersAndGroupsInfoProvider { get; private set; }

        public TransferDetail CurrentTransferDetail => _transferDetail;

        public string ErrorMessage
        {
            get => _errorMessage;
            // Raises the change notification on every set, even when the value is the same, so
            // bound views always refresh.
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// AD credentials needed to resolve user emails from AD 
        /// </summary>
        public AdCredentialsObject AdCredentials { get; set; }
        #endregion

        /// <summary>
        /// Replaces the shared TransferDetail and then re-reads it, so that the cached field and
        /// CurrentTransferDetail return the new instance.
        /// </summary>
        public void ResetTransferDetailInstance()
        {
            TransferDetail.ResetInstance();
            _transferDetail = TransferDetail.GetInstance();
        }

        #region Constructors

        public TransferJobConfigViewModel(MessagingService messagingService) : base(messagingService)
        {
            Messenger.Default.Register<UpdateMainViewMessage>(
                this,ReceiveUpdateMainViewMessage);


            Messenger.Default.Register<UploadDoneMessage>(
                this, HandleUploadDoneMessage);
            Messenger.Default.Register<SessionMessage>(
                this, HandleSessionMessage);

            InaccessibleFilesList = new List<string>();
            InaccessibleFoldersList = new List<string>();
            ExcludedFileTypes = new List<string>();

       

            // Each child is registered with a container-controlled lifetime, so the container
            // keeps one instance per type, and is resolved at once so its constructor runs now;
            // TransferTypeSelectionViewModel subscribes to TransferConfigStateUpdateMessage in its
            // constructor and must exist before ShowInitialView sends one.
            UnityContainerProvider.Current.UnityContainer.RegisterType<TransferTypeSelectionViewModel>(new ContainerControlledLifetimeManager()).Resolve<TransferTypeSelectionViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<BrowseViewModel>(new ContainerControlledLifetimeManager()).Resolve<BrowseViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<PreMigrationSummaryViewModel>(new ContainerControlledLifetimeManager()).Resolve<PreMigrationSummaryViewModel>();
            // These subscriptions to static governor events are never removed, so the governor
            // keeps this instance alive.
            Governor.RaiseKillSwitchEvent += HandleKillSwitchEvent;
            Governor.RaiseResumeKillSwitchEvent += HandleResumeKillSwitchEvent;
        }

        private void HandleResumeKillSwitchEvent(object sender, KillSwitchEventArgs e)
        {
            // Dispatcher.Invoke runs the update synchronously on the UI thread, so ErrorMessage
            // and its change notification are set there whichever thread raised the event.
            Application.Current.Dispatcher.Invoke(() => SetKillSwitchErrorIfAny(false));
        }

        private void HandleKillSwitchEvent(object sender, KillSwitchEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() => SetKillSwitchErrorIfAny(true));
        }

        /// <summary>
        /// A false flag clears the message; a true flag shows the traffic-pause text while the
        /// upload screen is active and the browse warning on any other child.
        /// </summary>
        private void SetKillSwitchErrorIfAny(bool killSwitch)
        {
            if (!killSwitch)
            {
                ErrorMessage = string.Empty;
                return;
            }

            if (ChildViewModel is UploadViewModel)
            {
                ErrorMessage = AppResources.MigrationHasBeenPausedDueToTraffic;

            }
            else
            {
                ErrorMessage = AppResources.KillSwitchBrowseMessage;
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Handles only requests for the new-transfer view; the order is: make this the active view
        /// model, reset settings with a fresh provider, push the first state, then reapply the
        /// governor's current kill-switch flag.
        /// </summary>
        private void ReceiveUpdateMainViewMessage(UpdateMainViewMessage action)
        {
            if (action.MainView != MainView.NewTransferView)
            {
                return;
            }
            Logger.WriteAppLog("Showing transfer job config view");
            SendChangeViewModelMessage();
            Reset(createNewInstances:true);
            ShowInitialView();
            SetKillSwitchErrorIfAny(Governor.KillSwitchRaised);
        }

        /// <summary>
        /// Ignored unless the upload screen is showing; otherwise it switches to the transfer
        /// details of the finished job with a Done button that returns to the home view.
        /// </summary>
        private void HandleUploadDoneMessage(UploadDoneMessage message)
        {
            if (!(ChildViewModel is UploadViewModel))
            {
                return;
            }

            Logger.WriteAppLog("[TransferJobConfigViewModel.HandleUploadDoneMessage] >>>").Forget();

            var goBackCommand = new DelegateCommand((param) =>
            {
                _messagingService.SendMessage(new UpdateMainViewMessage { MainView = MainView.HomeView });

            });
            _messagingService.SendMessage(new ShowTransferDetailsMessage()
            {
                ParentViewModel = this,
                UploadJob = message.UploadJob,
                GoBackText = AppResources.ButtonText_Done,
                GoBackCommand = goBackCommand
            });
        }

        /// <summary>
        /// Declared async void because it is a message handler, so any exception after the await
        /// cannot be caught by the sender.
        /// </summary>
        private async void HandleSessionMessage(SessionMessage message)
        {
            if (message.SessionMessageType == SessionMessageType.LoginSucceeded)
            {
                Reset(createNewInstances: true);
                // The cleanup does file and settings work on a thread-pool thread; the
                // scheduled-job check only runs once it has finished, so jobs already flagged
                // NeedsInput are seen in their new state.
                await Task.Run(() => CheckForScheduledPermissionMigrationJobs());
                StartScheduledJobIfAny();
                // Removing the handler before adding it again keeps one subscription after
                // repeated logins, so one scheduler update starts at most one check.
                JobScheduler.Current.SchedulerUpdated -= HandleSchedulerUpdated;
                JobScheduler.Current.SchedulerUpdated += HandleSchedulerUpdated;

            }
            else if (message.SessionMessageType == SessionMessageType.LogoutSucceeded)
            {
                // On logout the settings are cleared and the provider is left null; no new API
                // client is used.
                Reset(createNewInstances: false);
            }
        }

        private void HandleSchedulerUpdated(ScheduleInfo schedule)
        {
            StartScheduledJobIfAny();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Shared by login and scheduler updates: it asks the scheduler for a job due now and
        /// starts it only if no other transfer is running; a skipped job is just logged and not
        /// queued here.
        /// </summary>
        private void StartScheduledJobIfAny()
        {
            var job = JobScheduler.Current.GetUploadJobToRunNow();
            if (job == null)
            {
                Logger.WriteAppLog("[StartScheduledJobIfAny] No Job to run now.");
                return;
            }
            Logger.WriteAppLog("[StartScheduledJobIfAny] Job found to run now: " + job.ToLogString());

            if (UnityContainerProvider.Current.UnityContainer.Resolve<UploadViewModel>().IsTransferInProgress)
            {
                Logger.WriteAppLog("[StartScheduledJobIfAny] Another transfer in progress, ignoring the scheduled job.");
                return;
            }

            // The job must be set on the uploader before the upload view is shown and the start
            // message is sent, since those steps work on the uploader's current job.
            UploadService.Uploader.CurrentUploadJob = job;
            SendChangeViewModelMessage();
            StartTransfer();
        }

        private void ShowInitialView()
        {
            // Only admin users get the transfer-type choice; everyone else gets the Invalid state,
            // which the transfer-type screen ignores.
            TransferConfigState state = UploadService.Uploader.IsUserAdmin ? TransferConfigState.ChooseTransferType : TransferConfigState.Invalid;
            _messagingService.SendMessage(new TransferConfigStateUpdateMessage { TransferConfigState = state, ClearOldData = true });
        }

        private void SendChangeViewModelMessage()
        {
            _messagingService.SendMessage(new ChangeViewModelMessage(this));
        }

        /// <summary>
        /// Puts back the defaults (no expected time, DataOnly migration) and drops the
        /// users-and-groups provider; with createNewInstances a new provider is built on the
        /// current API client and also stored in the static PermissionMigrationHelper, so both use
        /// the same instance.
        /// </summary>
        private void Reset(bool createNewInstances = false)
        {
            ExpectedTimeOfUpload = null;
            MigrationType = MigrationType.DataOnly;
            SfUsersAndGroupsInfoProvider = null;
            if (createNewInstances)
            {
                SfUsersAndGroupsInfoProvider = new SfUsersAndGroupsInfoProvider(UploadService.Uploader.ApiClient);
                PermissionMigrationHelper.SfUsersAndGroupsInfoProvider = SfUsersAndGroupsInfoProvider;
            }
        }

        /// <summary>
        /// The upload view is shown before the Started message, and its Back button takes the user
        /// to the first state of the flow, not to the home view.
        /// </summary>
        private void StartTransfer()
        {

            _messagingService.SendMessage(new ShowUploadInProgressMessage()
            {
                ParentViewModel = this,
                GoBackText = AppResources.ButtonText_Back,
                GoBackCommand = new DelegateCommand((param) => { ShowInitialView(); })
            });
            _messagingService.SendMessage(new TransferProcessMessage(TransferProcessStatus.Started));
        }

        /// <summary>
        /// Used to delete the csv data that we had stored with two different data versions (Login name and email addresses)
        /// only in v4.3.1 we had stored email addresses
        /// </summary>
        private void CheckForScheduledPermissionMigrationJobs()
        {
            var userSettingsStore = SettingsStoreProvider.GetCurrentUserSettingsStore();
            // The cleanup runs only while the stored DataVersion equals the enum's default value;
            // the store is saved first, then the CSV folder is deleted and open permission jobs
            // are flagged.
            if (userSettingsStore.DataVersion == default(DataVersion))
            {
                userSettingsStore.Save();
                DeletePermissionsFolder();
                HandleScheduledPermissionMigrationJobs();
            }
        }

        /// <summary>
        /// Delete the location where we are storing the csv files
        /// Skip this step if the location doesn't exist
        /// </summary>
        private void DeletePermissionsFolder()
        {
            if (Directory.Exists(GlobalInfo.PermissionMigrationCsvDataFolderPath))
            {
                FileFolderHelper.DeleteDirectory(GlobalInfo.PermissionMigrationCsvDataFolderPath);
            }
        }

        /// <summary>
        /// Called from a worker thread; every job that has not completed, been cancelled or failed
        /// and is not DataOnly is set to NeedsInput, so its permission data must be given again.
        /// </summary>
        private void HandleScheduledPermissionMigrationJobs()
        {
            var uploadJobsObservableCollection = JobScheduler.Current.UploadJobsObservableCollection;
            bool needsInput = false;
            foreach (var uploadJob in uploadJobsObservableCollection)
            {
                if (uploadJob.UploadJobState != UploadJobState.Complete
                    && uploadJob.UploadJobState != UploadJobState.Cancelled
                    && uploadJob.UploadJobState != UploadJobState.Failed
                    && uploadJob.MigrationType != MigrationType.DataOnly)
                {
                    // This job will be shown as Needs Input to the user. 
                    uploadJob.UploadJobState = UploadJobState.NeedsInput;
                    needsInput=true;
                }
            }

            // Shown at most once, however many jobs were flagged, and never when the app was
            // auto-started; the dialog is marshalled to the UI thread because this code runs on a
            // worker thread.
            if (needsInput && !Globals.IsAppAutoStarted)
            {
                Application.Current.Dispatcher.Invoke(ShowNeedsInputDialog);
            }
        }

        /// <summary>
        /// Show a generic message to the user that some of the jobs need input.
        /// </summary>
        private void ShowNeedsInputDialog()
        {
            Logger.WriteAppLog("[ShowNeedsInputDialog] >>>");
            var dialogBox = new DialogBox(DialogType.Info, AppResources.JobsNeedInfoError, AppResources.JobsNeedInfoMsg, "OK", false, null, true);
            // ShowDialog is modal, so the switch to the manage-jobs view happens only after the
            // user closes the box.
            dialogBox.ShowDialog();

            _messagingService.SendMessage(new UpdateMainViewMessage() { MainView = MainView.ManageJobsView });
        }
        #endregion
    }
}
