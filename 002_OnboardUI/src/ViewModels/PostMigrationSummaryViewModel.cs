/*
 * Shows the outcome of one completed, failed or cancelled upload job. From there the user can open
 * the job's log files, view its source folders or rerun it. Everything starts from a
 * ShowTransferDetailsMessage received through the default messenger. Its handler stores the job,
 * its TransferDetail and log key, fills the display fields, sets the parent view's texts and
 * buttons, and then decides which log links to show. The open-list and restart commands all read
 * the state stored by that handler. Restart clears two log files and the transfer counters, then
 * sends a start message for the same job object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.Extensions;
using Onboard.UI.Helpers;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.Views;
using Onboard.Utils;

namespace Onboard.UI.ViewModels
{
    /// <summary>
    /// Child view model that only learns its hosting ParentBaseViewModel from the incoming message.
    /// </summary>
    public class PostMigrationSummaryViewModel : ChildBaseViewModel
    {
        /// <summary>
        /// Counters and log key of the job on display; replaced by each message and cleared in
        /// place by a restart.
        /// </summary>
        public TransferDetail TransferDetail { get; set; }

        public string MigrationType { get; private set; }
        public string DestinationPath { get; private set; }
        /// <summary>
        /// False only for the personal-folders ownership migration type, where Initialize does not
        /// assign DestinationPath at all.
        /// </summary>
        public bool IsDestinationValid { get; private set; }
        /// <summary>
        /// Set from the job state in Initialize; when a log key exists it becomes the failed-items
        /// link visibility directly.
        /// </summary>
        public bool JobFailed { get; private set; }
        public ICommand OpenCompletedListCommand { get; private set; }
        public ICommand OpenFailedListCommand { get; private set; }
        public ICommand OpenCancelledListCommand { get; private set; }
        public ICommand OpenPermissionFailedListCommand { get; private set; }
        public ICommand RestartTheSameJobCommand { get; private set; }
        public ICommand ViewSourceFoldersCommand { get; private set; }

        /// <summary>
        /// Taken from each message; receives the description texts and the button list.
        /// </summary>
        private ParentBaseViewModel ParentViewModel { get; set; }

        /// <summary>
        /// Job from the last message; the restart command sends this same instance back to the
        /// scheduler.
        /// </summary>
        private UploadJob _uploadJob;

        /// <summary>
        /// Each link flag raises a change notification on every set, even an unchanged one, so the
        /// bound links refresh after each message.
        /// </summary>
        private bool _completeItemsLinkVisible;
        public bool CompleteItemsLinkVisible
        {
            get => _completeItemsLinkVisible;
            set
            {
                _completeItemsLinkVisible = value;
                OnPropertyChanged("CompleteItemsLinkVisible");
            }
        }

        private bool _failedItemsLinkVisible;
        public bool FailedItemsLinkVisible
        {
            get => _failedItemsLinkVisible;
            set
            {
                _failedItemsLinkVisible = value;
                OnPropertyChanged("FailedItemsLinkVisible");
            }
        }

        private bool _failedPermissionLinkVisible;
        public bool FailedPermissionLinkVisible
        {
            get => _failedPermissionLinkVisible;
            private set
            {
                _failedPermissionLinkVisible = value;
                OnPropertyChanged("FailedPermissionLinkVisible");
            }
        }

        private bool _canceledItemsLinkVisible;
        public bool CanceledItemsLinkVisible
        {
            get => _canceledItemsLinkVisible;
            set
            {
                _canceledItemsLinkVisible = value;
                OnPropertyChanged("CanceledItemsLinkVisible");
            }
        }

        /// <summary>
        /// True unless the failure count is zero while the failed-items link is shown. For example,
        /// 0 failed uploads on a failed job (link visible) hides the count, and 0 on a completed
        /// job shows it.
        /// </summary>
        public bool ShowTotalFilesFailedCount
        {
            get
            {
                return TransferDetail.TotalFileUploadsFailed != 0 || (TransferDetail.TotalFileUploadsFailed == 0 && !FailedItemsLinkVisible);
            }
        }

        public string ErrorText { get; set; }

        public bool MultipleSourceFolderSelected
        {
            get { return SourceFoldersList.Count() > 1; }
        }

        public IEnumerable<ISourceFolder> SourceFoldersList { get; set; }

        /// <summary>
        /// Empty string when the list is null or empty, otherwise the first folder's display name.
        /// </summary>
        public string FirstSourceFolderDisplayName
        {
            get
            {
                if (SourceFoldersList == null || SourceFoldersList.Count() <= 0)
                {
                    return string.Empty;
                }
                return SourceFoldersList.First().DisplayName;
            }
        }

        /// <summary>
        /// Name, not display name, of the first folder; this is the value passed with the log key
        /// to every log path lookup below.
        /// </summary>
        private string FirstSourceFolderName
        {
            get
            {
                if (SourceFoldersList == null || SourceFoldersList.Count() <= 0)
                {
                    return string.Empty;
                }
                return SourceFoldersList.First().Name;
            }
        }

        /// <summary>
        /// Passes the folder count as the only format argument of the resource string.
        /// </summary>
        public string ViewSourceFoldersLinkText
        {
            get
            {
                return string.Format(AppResources.View_Source_Folders, SourceFoldersList.Count());
            }
        }

        /// <summary>
        /// Empty until a message supplies the job's log key. While it is empty, the open-list
        /// handlers return early and SetVisibilityOfFilesLinks hides every link.
        /// </summary>
        private string _transferLoggerKey = string.Empty;

        /// <summary>
        /// Creates the commands and subscribes to ShowTransferDetailsMessage; nothing else is set
        /// up until such a message arrives.
        /// </summary>
        public PostMigrationSummaryViewModel(MessagingService messagingService) : base(messagingService)
        {
            OpenCompletedListCommand = new DelegateCommand(OpenCompletedList);
            OpenCancelledListCommand = new DelegateCommand(OpenCancelledList);
            OpenFailedListCommand = new DelegateCommand(OpenFailedList);
            OpenPermissionFailedListCommand = new DelegateCommand(OpenPermissionFailureList);
            RestartTheSameJobCommand = new DelegateCommand(RestartTheSameJobCommandHandler);
            ViewSourceFoldersCommand = new DelegateCommand(ViewSourceFoldersCommandHandler);

            Messenger.Default.Register<ShowTransferDetailsMessage>(this, HandleShowTransferDetailsMessage);
        }

        /// <summary>
        /// Opens the transferred-items log for this key and first folder, then sends the analytics
        /// event; with no key it returns after the entry log line. The other three open handlers
        /// follow the same steps with their own log path and event.
        /// </summary>
        private void OpenCompletedList(object param)
        {
            Logger.WriteAppLog("[OpenCompletedList] >>>");
            if (string.IsNullOrEmpty(_transferLoggerKey))
            {
                return;
            }
            var filePath = Logger.GetTransferedListLogFilePath(_transferLoggerKey, FirstSourceFolderName);
            OpenFile(filePath);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferComplete.ViewSuccessful);
        }

        private void OpenCancelledList(object param)
        {
            Logger.WriteAppLog("[OpenCancelledList] >>>");
            if (string.IsNullOrEmpty(_transferLoggerKey))
            {
                return;
            }
            var filePath = Logger.GetFailureCancelledLogFilePath(_transferLoggerKey, FirstSourceFolderName);
            OpenFile(filePath);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferComplete.ViewCancelled);
        }

        private void OpenFailedList(object param)
        {
            Logger.WriteAppLog("[OpenFailedList] >>>");
            if (string.IsNullOrEmpty(_transferLoggerKey))
            {
                return;
            }
            var filePath = Logger.GetFailureLogFilePath(_transferLoggerKey, FirstSourceFolderName);
            OpenFile(filePath);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferComplete.ViewFailed);
        }

        private void OpenPermissionFailureList(object param)
        {
            Logger.WriteAppLog("[OpenPermissionFailedList] >>>");
            if (string.IsNullOrEmpty(_transferLoggerKey))
            {
                return;
            }
            var filePath = Logger.GetPermissionFailureLogFilePath(_transferLoggerKey, FirstSourceFolderName);
            OpenFile(filePath);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferComplete.ViewFailedPermissions);
        }

        /// <summary>
        /// Does nothing when the file is absent; otherwise passes the path to Process.Start so the
        /// shell opens it.
        /// </summary>
        private void OpenFile(string filePath)
        {
            if (!System.IO.File.Exists(filePath))
            {
                return;
            }
            System.Diagnostics.Process.Start(filePath);
        }

        /// <summary>
        /// The job, TransferDetail and log key are stored first because Initialize, the restart
        /// check and the link visibility step all read them. Link visibility comes last, after
        /// UpdateChildViewModel.
        /// </summary>
        private void HandleShowTransferDetailsMessage(ShowTransferDetailsMessage message)
        {
            _uploadJob = message.UploadJob;
            Logger.WriteAppLog($"[HandleShowTransferDetailsMessage] uploadJob: {this._uploadJob.ToLogString()}");

            TransferDetail = message.UploadJob.TransferDetail;
            _transferLoggerKey = TransferDetail.LogFileNameKey;

            ParentViewModel = message.ParentViewModel;

            // Initialize also reads the _uploadJob field for the source folder list, so that field
            // must be set before this call.
            Initialize(_uploadJob);

            string description = string.Empty;
            // Only Cancelled, Complete and Failed are accepted; any other state throws before the
            // parent view is touched.
            switch (_uploadJob.UploadJobState)
            {
                case UploadJobState.Cancelled:
                    description = AppResources.TransferCanceled;
                    break;
                case UploadJobState.Complete:
                // Failed shares the completed-transfer description; the failure shows up in
                // JobFailed and ErrorText instead.
                case UploadJobState.Failed:
                    description = AppResources.Upload_Short_Description_Transfer_Complete;
                    break;
                default:
                    throw new Exception(string.Format("Invalid upload job state in post migration summary view, passed job state: {0}", _uploadJob.UploadJobState));
            }

            ParentViewModel.Description = description;
            ParentViewModel.SubDescription = string.Empty;

            var buttonInfos = new List<ButtonInfo>();
            // The message's go-back command is also kept in _goBackCommand so the restart handler
            // can run it first.
            buttonInfos.Add(new ButtonInfo
            {
                Text = message.GoBackText,
                Command = _goBackCommand = message.GoBackCommand,
                ButtonStyle = ButtonStyle.Primary 
            });

            // Adds a second primary button for restarting the job when the check below allows it.
            if (CheckIfNeedToProvideRestartJobOption())
            {
                buttonInfos.Add(new ButtonInfo
                {
                    Text = AppResources.RestartText,
                    Command = RestartTheSameJobCommand,
                    ButtonStyle = ButtonStyle.Primary
                });
            }

            ParentViewModel.UpdateChildViewModel(this, buttonInfos);

            SetVisibilityOfFilesLinks();
        }

        private ICommand _goBackCommand;

        /// <summary>
        /// Returns false for Unknown job types. Otherwise it returns true, because the switch in
        /// the handler has already rejected every state other than the three tested here.
        /// </summary>
        private bool CheckIfNeedToProvideRestartJobOption()
        {
            if(_uploadJob.UploadJobType == UploadJobType.Unknown)
            {
                return false;
            }

            if(_uploadJob.UploadJobState == UploadJobState.Complete || _uploadJob.UploadJobState == UploadJobState.Cancelled || _uploadJob.UploadJobState == UploadJobState.Failed)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With no logger key all four links are hidden.
        /// </summary>
        private void SetVisibilityOfFilesLinks()
        {
            
            if (string.IsNullOrWhiteSpace(_transferLoggerKey))
            {
                this.CompleteItemsLinkVisible = false;
                this.CanceledItemsLinkVisible = false;
                this.FailedItemsLinkVisible = false;
                this.FailedPermissionLinkVisible = false;
                return;
            }

            // The completed link follows the uploaded-file count, the failed link follows the job
            // state, and the cancelled and permission links follow whether their log files have
            // content.
            this.CompleteItemsLinkVisible = IsCompleteItemsLinkVisible();
            this.CanceledItemsLinkVisible = IsCanceledItemsLinkVisible();
            this.FailedItemsLinkVisible = JobFailed;
            this.FailedPermissionLinkVisible = IsPermissionFailureItemsLinkVisible();
        }

        private bool IsCompleteItemsLinkVisible()
        {
            return (this.TransferDetail.TotalFilesUploaded != 0);
        }

        private bool IsCanceledItemsLinkVisible()
        {
            return FileFolderHelper.FileHasContent(Logger.GetFailureCancelledLogFilePath(_transferLoggerKey, FirstSourceFolderName));
        }

        private bool IsFailedItemsLinkVisible()
        {
            return FileFolderHelper.FileHasContent(Logger.GetFailureLogFilePath(_transferLoggerKey, FirstSourceFolderName));

        }

        private bool IsPermissionFailureItemsLinkVisible()
        {
            return FileFolderHelper.FileHasContent(Logger.GetPermissionFailureLogFilePath(_transferLoggerKey, FirstSourceFolderName));
        }

        /// <summary>
        /// Navigates back first, then clears the cancelled and failure logs and the transfer
        /// counters so the rerun starts from zero. Finally it sends StartScheduledJobMessage with
        /// the same job. The transferred-items and permission-failure logs are not cleared here.
        /// </summary>
        private void RestartTheSameJobCommandHandler(object param)
        {
            Logger.WriteAppLog("[RestartTheSameJobCommandHandler] >>>");

            _goBackCommand.Execute(null);

            ResetLogFiles();
            ResetTransferDetails();

            // Every migration type except data-only goes through the AD credential step.
            if (_uploadJob.MigrationType != Onboard.UI.Scheduler.MigrationType.DataOnly)
            {
                HandleADAuthentication();
            }

            _messagingService.SendMessage(new StartScheduledJobMessage
            {
                UploadJob = _uploadJob
            });

            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferComplete.Restart);
        }

        /// <summary>
        /// Opens a modal list of the job's source folders with the remove button hidden.
        /// </summary>
        private void ViewSourceFoldersCommandHandler(object param)
        {
            var sourceFoldersView = new SourceFoldersView(this.SourceFoldersList);
            sourceFoldersView.ShowRemoveButton = false;
            sourceFoldersView.ShowDialog();
        }

        /// <summary>
        /// Overwrites both log files with empty text, creating them if they do not exist.
        /// </summary>
        private void ResetLogFiles()
        {
            System.IO.File.WriteAllText(Logger.GetFailureCancelledLogFilePath(_transferLoggerKey, FirstSourceFolderName), string.Empty);
            System.IO.File.WriteAllText(Logger.GetFailureLogFilePath(_transferLoggerKey, FirstSourceFolderName), string.Empty);
        }

        private void ResetTransferDetails()
        {
            TransferDetail.Reset();
        }

        private void HandleADAuthentication()
        {
            // Only jobs with no stored AD credentials are passed to the setup helper for older
            // jobs.
            if ((_uploadJob.AdCredentials == null))
            {
                Onboard.UI.Helpers.ADCredentialsSetupHelper.SetUpADCredentialsForOlderJobs(_uploadJob);
            }
        }

        /// <summary>
        /// ErrorText joins the failure reason and the suggested action with a space, so with both
        /// null it is a single space.
        /// </summary>
        private void Initialize(UploadJob uploadJob)
        {
            if (uploadJob.MigrationType == Onboard.UI.Scheduler.MigrationType.WithOwnershipToPersonalFolders)
            {
                this.IsDestinationValid = false;
            }
            else
            {
                this.IsDestinationValid = true;
                this.DestinationPath = uploadJob.DestinationPath;
            }

            this.SourceFoldersList = _uploadJob.SourceFolderList;

            this.MigrationType = EnumExtension.GetDescription(uploadJob.MigrationType);
            ErrorText = uploadJob.ReasonForFailure + " " + uploadJob.ActionToTakeAfterFailure;
            this.JobFailed = uploadJob.UploadJobState == UploadJobState.Failed;
        }
    }
}
