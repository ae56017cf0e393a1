/*
 * Shows the details of a pending or recurring job inside whichever parent sends
 * ShowPendingJobDetailsMessage. The handler sets the parent's title and builds a progress panel,
 * plus a schedule panel when the job has schedule info. It then installs itself with its buttons.
 * Cancel and Mark as complete change the job's state through the scheduler and then run the back
 * command that came with the message, so control returns to the sender.
 */
using Onboard.UI.Resources;
using Onboard.UI.Messages;
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Services;
using System.Windows.Input;
using MeldaRix.Sync.MigrationEngine;
using Onboard.UI.Controls.ViewModels;
using System.Collections.Generic;
using Onboard.UI.Scheduler;
using Onboard.UI.Views;
using MeldaRix.Sync.MigrationEngine.Extensions;
using Onboard.UI.Lib.Commands;

namespace Onboard.UI.ViewModels
{
    public class PendingJobDetailsViewModel : ChildBaseViewModel
    {
        private BaseViewModel _currentProgressPanelViewModel;

        public BaseViewModel CurrentProgressPanelViewModel
        {
            get { return _currentProgressPanelViewModel; }
            set
            {
                _currentProgressPanelViewModel = value;
                OnPropertyChanged(nameof(CurrentProgressPanelViewModel));
            }
        }

        private BaseViewModel _scheduleDetailsViewModel;

        public BaseViewModel ScheduleDetailsViewModel
        {
            get { return _scheduleDetailsViewModel; }
            private set
            {
                _scheduleDetailsViewModel = value;
                OnPropertyChanged(nameof(ScheduleDetailsViewModel));
            }
        }

        private ParentBaseViewModel ParentViewModel { get; set; }

        public PendingJobDetailsViewModel(MessagingService messagingService) : base(messagingService)
        {
            Messenger.Default.Register<ShowPendingJobDetailsMessage>(this, (message) => ShowPendingJobDetailsMessageHandler(message));
        }

        private void ShowPendingJobDetailsMessageHandler(ShowPendingJobDetailsMessage message)
        {
            Logger.WriteAppLog("Showing pending job details view");
            // The id is copied out so that Cancel looks the job up again in the scheduler when
            // clicked, instead of using the message's job object.
            var jobId = message.UploadJob.JobId;
            ParentViewModel = message.ParentViewModel;
            ParentViewModel.Description = AppResources.TransferPending;
            ParentViewModel.SubDescription = string.Empty;
            Initialize(message.UploadJob);
            // Buttons in order: the sender's back button (primary), then Cancel (secondary).
            // Recurring jobs get a third button, Mark as complete (primary).
            List<ButtonInfo> buttons = new List<ButtonInfo>
            {
                new ButtonInfo
                {
                    Text = message.GoBackText,
                    Command = message.GoBackCommand,
                    ButtonStyle = ButtonStyle.Primary
                },
                new ButtonInfo
                {
                    Text = AppResources.Cancel,
                    Command = new DelegateCommand((commandParam) => CancelJob(jobId, message.GoBackCommand)),
                    ButtonStyle = ButtonStyle.Secondary
                }
            };
            if (message.UploadJob.IsRecurrentJob)
            {
                buttons.Add(new ButtonInfo
                {
                    Text = AppResources.MarkAsComplete,
                    Command = new DelegateCommand((commandParam) => MarkAsComplete(message.UploadJob, message.GoBackCommand)),
                    ButtonStyle = ButtonStyle.Primary
                });
            }
            ParentViewModel.UpdateChildViewModel(this, buttons);
        }

        private void CancelJob(string jobId, ICommand goBackCommand)
        {
            Logger.WriteAppLog("[PendingJobDetailsView.CancelJob] cancel button clicked");
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.ManageTransfer.CancelPendingTransfer);
            var dialog = new DialogBox(DialogType.Warning, AppResources.Cancel, AppResources.AreYouSureYouWantToCancel, AppResources.YesText, true, AppResources.NoText);
            // Declining, or closing the dialog without an answer, leaves the job unchanged and
            // stays on this screen.
            if (!(dialog.ShowDialog().GetValueOrDefault()))
            {
                return;
            }
            var uploadJob = JobScheduler.Current.UploadJobs[jobId];
            Logger.WriteAppLog($"[PendingJobDetailsView.CancelJob] user wants to cancel the job: {uploadJob.ToLogString()}");
            JobScheduler.Current.UpdateJobState(uploadJob, UploadJobState.Cancelled);
            // Runs only after the state change. For the jobs list this back command calls its
            // ShowThisView.
            goBackCommand.Execute(null);
        }

        private void MarkAsComplete(UploadJob uploadJob, ICommand goBackCommand)
        {
            Logger.WriteAppLog("[PendingJobDetailsView.CancelJob] mark as complete button clicked");
            // Uses the job object carried by the message rather than a fresh lookup, then returns
            // through the back command.
            JobScheduler.Current.UpdateJobState(uploadJob, UploadJobState.Complete);
            goBackCommand.Execute(null);
        }

        private void Initialize(UploadJob uploadJob)
        {
            if (uploadJob.TransferDetail == null)
            {
                TransferDetail.GetEmptyInstance();
            }
          
            // A new progress panel is built on every show, so it always reflects the job passed in
            // this message.
            CurrentProgressPanelViewModel = new PendingJobProgressViewModel(uploadJob, _messagingService);
            // A job without schedule info shows no schedule details.
            ScheduleDetailsViewModel = uploadJob.ScheduleInfo != null ? new ScheduleDetailsViewModel(_messagingService, uploadJob.SchedulerId) : null;
        }
    }
}
