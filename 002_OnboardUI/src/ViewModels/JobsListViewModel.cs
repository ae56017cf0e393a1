/*
 * Keeps a sorted copy of the scheduler's job queue for the transfer queue screen and sends job
 * commands to the matching detail screens. The constructor fills UploadJobs and subscribes to two
 * scheduler events: status changes and collection changes. Each event rebuilds the copy and
 * recomputes the clear-link flag, and a collection change also recomputes the empty-queue flag.
 * When a ShowJobsListViewMessage arrives, its sender becomes ParentViewModel and this view
 * installs itself as that parent's child. Detail screens are reached by messages that carry a back
 * command, and that command calls ShowThisView again.
 */
using Onboard.UI.Lib.Commands;
using Onboard.UI.Helpers;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.Views;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Source;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Input;

namespace Onboard.UI.ViewModels
{
    public class JobsListViewModel : ChildBaseViewModel
    {
        /// <summary>
        /// Starts true, so the queue is treated as empty until the constructor counts the jobs.
        /// </summary>
        private bool _queueEmpty = true;
        private bool _clearCompleteJobsLinkVisible;

        /// <summary>
        /// UploadJobs is this view's own sorted copy of the scheduler's jobs. UpdateJobsCollection
        /// rebuilds it wholesale, so any item added here directly is lost on the next scheduler
        /// event.
        /// </summary>
        public ObservableCollection<UploadJob> UploadJobs { get; private set; }
        public ICommand ClearJobsCommand { get; private set; }
        public ICommand ShowJobDetailsCommand { get; private set; }
        public ICommand CreateNewTransferCommand { get; private set; }
        public ICommand GetJobInfoCommand { get; private set; }
        public ICommand ViewSourceFoldersCommand { get; private set; }
        public bool IsQueueEmpty
        {
            get { return _queueEmpty; }
            set
            {
                _queueEmpty = value;
                OnPropertyChanged(nameof(IsQueueEmpty));
            }
        }
        public bool ClearCompleteJobsLinkVisible
        {
            get { return _clearCompleteJobsLinkVisible; }
            set
            {
                _clearCompleteJobsLinkVisible = value;
                OnPropertyChanged(nameof(ClearCompleteJobsLinkVisible));
            }
        }

        /// <summary>
        /// Only HandleShowJobsListView sets this. ShowThisView and the detail-screen methods read
        /// it, so they rely on that message having been handled first.
        /// </summary>
        private ParentBaseViewModel ParentViewModel { get; set; }

        public JobsListViewModel(MessagingService messagingService) : base(messagingService)
        {
            UploadJobs = new ObservableCollection<UploadJob>();
            // The instance must exist before a ShowJobsListViewMessage is sent, or that message
            // has no receiver here.
            Messenger.Default.Register<ShowJobsListViewMessage>(this, (message) => HandleShowJobsListView(message));
            ClearJobsCommand = new DelegateCommand(ClearJobsCommandHandler);
            CreateNewTransferCommand = new DelegateCommand(CreateNewTransferCommandHandler);
            ShowJobDetailsCommand = new DelegateCommand(ShowJobDetailsCommandHandler);
            GetJobInfoCommand = new DelegateCommand(GetJobInfoCommandHandler);
            ViewSourceFoldersCommand = new DelegateCommand(ViewSourceFoldersCommandHandler);
            // The first fill and both flags are computed here because the handlers subscribed
            // below only run on later changes.
            UpdateJobsCollection();
            IsQueueEmpty = UploadJobs.Count == 0;
            CheckIfNeedToShowClearCompleteJobsLink();
            // Both events are needed: a status change alters sort order and the clear link without
            // adding or removing items, so CollectionChanged alone would miss it.
            JobScheduler.Current.UploadJobStatusChanged += JobStatusChanged;
            JobScheduler.Current.UploadJobsObservableCollection.CollectionChanged += UploadJobs_CollectionChanged;
        }

        /// <summary>
        /// A state change can move a job into another priority group, so the list is re-sorted. The
        /// job count does not change, so IsQueueEmpty is left as it is.
        /// </summary>
        private void JobStatusChanged(UploadJob uploadJob)
        {
            CheckIfNeedToShowClearCompleteJobsLink();
            UpdateJobsCollection();
        }

        private void UploadJobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateJobsCollection();
            IsQueueEmpty = UploadJobs.Count == 0;
            CheckIfNeedToShowClearCompleteJobsLink();
        }

        private void UpdateJobsCollection()
        {
            // The scheduler's collection is copied and the copy sorted in place, which leaves the
            // scheduler's own order untouched. Example: a Pending job (priority 3) sorts after a
            // Running job (priority 1) even if it was scheduled earlier. Two Pending jobs compare
            // by ScheduleTime, earliest first.
            List<UploadJob> jobs = JobScheduler.Current.UploadJobsObservableCollection.ToList();
            // Jobs are ordered by state priority first, then by earlier ScheduleTime.
            jobs.Sort((job1, job2) => job1.UploadJobState != job2.UploadJobState ? (GetJobQueuePriority(job1.UploadJobState) < GetJobQueuePriority(job2.UploadJobState) ? -1 : 1) : job1.ScheduleTime.CompareTo(job2.ScheduleTime));

            // Clear raises a Reset notification and each Add its own notification, so a bound list
            // redraws the whole queue on every rebuild.
            UploadJobs.Clear();
            foreach (UploadJob job in jobs)
            {
                UploadJobs.Add(job);
            }
        }

        /// <summary>
        /// Lower numbers sort nearer the top: NeedsInput, Running, Failed, Pending, Recurring, then
        /// Cancelled. Every other state, Complete included, falls to 6 and sorts last.
        /// </summary>
        private int GetJobQueuePriority(UploadJobState jobState)
        {
            switch (jobState)
            {
                case UploadJobState.NeedsInput:
                    return 0;
                case UploadJobState.Running:
                    return 1;
                case UploadJobState.Failed:
                    return 2;
                case UploadJobState.Pending:
                    return 3;
                case UploadJobState.Recurring:
                    return 4;
                case UploadJobState.Cancelled:
                    return 5;
                default:
                    return 6;
            }
        }

        private void CheckIfNeedToShowClearCompleteJobsLink()
        {
            // Counts the same three states that ClearCompleteAndCanceledJobs removes, so the link
            // shows exactly when clearing would remove something.
            int jobsCount = (from job in JobScheduler.Current.UploadJobsObservableCollection
                             where job.UploadJobState == UploadJobState.Complete ||
                                job.UploadJobState == UploadJobState.Cancelled ||
                                job.UploadJobState == UploadJobState.Failed
                             select job).Count();
            ClearCompleteJobsLinkVisible = jobsCount != 0;
        }

        private void HandleShowJobsListView(ShowJobsListViewMessage message)
        {
            ParentViewModel = message.ParentViewModel;
            ShowThisView();
        }

        private void ShowThisView()
        {
            Logger.WriteAppLog("[JobsListViewModel.ShowThisView] >>>").Forget();
            // Restores the queue title and clears any subtitle left by a detail screen. It then
            // installs this view as the parent's child with a single Done button bound to
            // GoHomeCommand.
            ParentViewModel.Description = AppResources.TransferQueue;
            ParentViewModel.SubDescription = string.Empty;
            List<ButtonInfo> buttons = new List<ButtonInfo>
            {
                new ButtonInfo
                {
                    Text = AppResources.ButtonText_Done,
                    Command = GoHomeCommand,
                    ButtonStyle = ButtonStyle.Primary
                }
            };
            ParentViewModel.UpdateChildViewModel(this, buttons);
        }

        private void ClearJobsCommandHandler(object param)
        {
            Logger.WriteAppLog("[ClearJobsCommandHandler] >>>").Forget();
            // These counts only decide whether to ask: with no Complete, Cancelled or Failed job
            // the handler returns without a dialog. They read the scheduler's id-keyed UploadJobs,
            // not the observable collection that the link counts.
            int completedJobsCount = (from pair in JobScheduler.Current.UploadJobs
                                      where pair.Value.UploadJobState == UploadJobState.Complete
                                      select pair).Count();
            int cancelledJobsCount = (from pair in JobScheduler.Current.UploadJobs
                                      where pair.Value.UploadJobState == UploadJobState.Cancelled
                                      select pair).Count();
            int failedJobsCount = (from pair in JobScheduler.Current.UploadJobs
                                   where pair.Value.UploadJobState == UploadJobState.Failed
                                   select pair).Count();

            if (completedJobsCount == 0 && cancelledJobsCount == 0 && failedJobsCount == 0)
            {
                return;
            }

            DialogBox dialog = new DialogBox(DialogType.Warning, AppResources.ConfirmClearing, AppResources.AreYouSureClearText, AppResources.YesText, true, AppResources.NoText);
            // GetValueOrDefault treats a dialog closed without an answer (a null result) the same
            // as No.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                AnalyticsService.SendTrackEvent(AnalyticsService.Events.ManageTransfer.ClearTransfers);
                ClearCompleteAndCanceledJobs();
            }

            // Recomputed from the local copy after the dialog, whether or not anything was
            // removed.
            IsQueueEmpty = UploadJobs.Count == 0;
        }

        private void ViewSourceFoldersCommandHandler(object param)
        {
            // The command parameter is the job id string, used as the key into the scheduler's
            // UploadJobs. The folder dialog hides its remove button, so here it only displays the
            // folders.
            string jobId = param as string;
            var dialog = new SourceFoldersView((JobScheduler.Current.UploadJobs[jobId]).SourceFolderList)
            {
                ShowRemoveButton = false
            };
            dialog.ShowDialog();
        }

        private void GetJobInfoCommandHandler(object param)
        {
            Logger.WriteAppLog("GetJobInfoCommandHandler >>>");
            string jobId = param as string;
            // Looks the job up by the id parameter and hands the job to the helper.
            ADCredentialsSetupHelper.SetUpADCredentialsForOlderJobs(JobScheduler.Current.UploadJobs[jobId]);
        }

        private void ShowJobDetailsCommandHandler(object param)
        {
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.ManageTransfer.ViewTransfer);
            var jobId = param as string;
            var selectedJob = JobScheduler.Current.UploadJobs[jobId];
            var sourceFolders = selectedJob.SourceFolderList;
            Logger.WriteAppLog("[ShowJobDetailsCommandHandler] showing details for job " +
                $"with source {string.Join(", ", sourceFolders)} and state: {selectedJob.UploadJobState}");

            // Picks the detail screen from the job's current state. Running goes to the progress
            // screen, Pending and Recurring to the pending details, and Failed, Complete and
            // Cancelled to the transfer details. NeedsInput and any other state do nothing.
            switch (selectedJob.UploadJobState)
            {
                case UploadJobState.Running:
                    ShowRunningJobDetail();
                    break;
                case UploadJobState.Pending:
                case UploadJobState.Recurring:
                    ShowPendingJobDetails(selectedJob);
                    break;
                case UploadJobState.Failed:
                case UploadJobState.Complete:
                case UploadJobState.Cancelled:
                    ShowCompletedJobDetails(selectedJob);
                    break;
                default:
                    break;
            }
        }

        private void ShowRunningJobDetail()
        {
            Logger.WriteAppLog("ShowRunningJobDetail >>>");
            // The running screen receives only the parent and a back command, not the job. Its
            // Back returns to this list through ShowThisView.
            _messagingService.SendMessage(new ShowUploadInProgressMessage()
            {
                ParentViewModel = ParentViewModel,
                GoBackText = AppResources.ButtonText_Back,
                GoBackCommand = new DelegateCommand(commandParam => ShowThisView())
            });
        }

        private void ShowCompletedJobDetails(UploadJob uploadJob)
        {
            Logger.WriteAppLog("ShowCompletedJobDetails >>>");
            // The back command rebuilds this list's title and buttons in the same parent when
            // invoked.
            ICommand command = new DelegateCommand(commandParam => ShowThisView());
            _messagingService.SendMessage(new ShowTransferDetailsMessage()
            {
                ParentViewModel = ParentViewModel,
                UploadJob = uploadJob,
                GoBackText = AppResources.ButtonText_Back,
                GoBackCommand = command
            });
        }

        private void ShowPendingJobDetails(UploadJob uploadJob)
        {
            Logger.WriteAppLog("ShowPendingJobDetails >>>");
            var command = new DelegateCommand(commandParam => ShowThisView());
            // Pending jobs get Done instead of Back. That screen also runs this same command after
            // Cancel or Mark as complete to return here.
            _messagingService.SendMessage(new ShowPendingJobDetailsMessage()
            {
                ParentViewModel = ParentViewModel,
                UploadJob = uploadJob,
                GoBackText = AppResources.ButtonText_Done,
                GoBackCommand = command
            });
        }

        private void CreateNewTransferCommandHandler(object param)
        {
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.ManageTransfer.CreateNewTransfer);
            // Leaves this screen altogether by asking for the new-transfer main view.
            _messagingService.SendMessage(new UpdateMainViewMessage()
            {
                MainView = MainView.NewTransferView
            });
        }

        private void ClearCompleteAndCanceledJobs()
        {
            Logger.WriteAppLog("ClearCompleteAndCanceledJobs >>>");
            // ToList finishes the query before RemoveUploadJobs runs, so removal never happens
            // while the scheduler's lookup is still being enumerated.
            List<UploadJob> completedOrCanceledJobs = (from pair in JobScheduler.Current.UploadJobs
                                                       where pair.Value.UploadJobState == UploadJobState.Complete ||
                                                        pair.Value.UploadJobState == UploadJobState.Cancelled ||
                                                        pair.Value.UploadJobState == UploadJobState.Failed
                                                       select pair.Value).ToList();
            JobScheduler.Current.RemoveUploadJobs(completedOrCanceledJobs);
            Logger.WriteAppLog("Cleared completed and cancelled jobs");
        }
    }
}
