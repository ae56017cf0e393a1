/*
 * Lists the saved schedules and handles creating, viewing, editing and deleting them. The list is
 * the scheduler singleton's observable collection, and the view model watches it to keep an empty
 * flag and to pulse a new-item flag. It becomes the visible child when a ShowSchedulesListMessage
 * supplies the parent, and it re-shows itself after a matching CreateScheduleMessage. Editing is
 * blocked while the current upload uses the schedule, and deleting is blocked while any of its
 * jobs is running. A confirmed delete removes the schedule, marks its pending and recurring jobs
 * cancelled and saves the scheduler.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Sync.MigrationEngine;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.Views;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;

namespace Onboard.UI.ViewModels
{
    public class SchedulesListViewModel : ChildBaseViewModel
    {
        private bool _isNewElementAdded;
        /// <summary>
        /// Returns the scheduler's own collection rather than a copy, so changes made elsewhere
        /// appear here.
        /// </summary>
        public ObservableCollection<ScheduleInfo> SchedulersInfo
        {
            get { return JobScheduler.Current.SchedulersInfoObservableCollection; }
        }

        public bool IsNewElementAdded
        {
            get { return _isNewElementAdded; }
            set
            {
                _isNewElementAdded = value;
                OnPropertyChanged("IsNewElementAdded");
            }
        }

        public ICommand CreateNewScheduleCommand { get; private set; }
        public ICommand ShowScheduleDetailsCommand { get; private set; }
        public ICommand EditScheduleDetailsCommand { get; private set; }
        public ICommand DeleteScheduleDetailsCommand { get; private set; }

        /// <summary>
        /// Starts true and is recomputed in the constructor and on every collection change.
        /// </summary>
        private bool _scheduleListEmpty = true;
        public bool IsScheduleListEmpty
        {
            get { return _scheduleListEmpty; }
            set { _scheduleListEmpty = value; OnPropertyChanged("IsScheduleListEmpty"); }
        }

        private ParentBaseViewModel ParentViewModel { get; set; }
        /// <summary>
        /// HandleCreateScheduleMessage ignores any message whose id differs from this field.
        /// </summary>
        private string _lastCreateScheduleMessageId = string.Empty;

        public SchedulesListViewModel(MessagingService messagingService) : base(messagingService)
        {
            CreateNewScheduleCommand = new DelegateCommand(param => ShowCreateNewScheduleView());
            ShowScheduleDetailsCommand = new DelegateCommand(ShowScheduleDetailsView);
            EditScheduleDetailsCommand = new DelegateCommand(EditScheduleDetailsView);
            DeleteScheduleDetailsCommand = new DelegateCommand(DeleteCommandHandler);

            Messenger.Default.Register<ShowSchedulesListMessage>(this, HandleShowSchedulesListMessage);
            Messenger.Default.Register<CreateScheduleMessage>(this, HandleCreateScheduleMessage);

            IsScheduleListEmpty = SchedulersInfo.Count() == 0;
            // Subscribed after the initial count, so later adds and removes keep the empty flag
            // current.
            SchedulersInfo.CollectionChanged += SchedulersInfo_CollectionChanged;
        }

        private void SchedulersInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsScheduleListEmpty = SchedulersInfo.Count() == 0;

            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                // Set to true and straight back to false so bindings see a one-shot signal for
                // each add; between adds it stays false.
                IsNewElementAdded = true;
                IsNewElementAdded = false;
            }
        }

        private void HandleShowSchedulesListMessage(ShowSchedulesListMessage message)
        {
            // The parent is only known from this message, and ShowThisView depends on it.
            ParentViewModel = message.ParentViewModel;
            ShowThisView();
        }

        private void ShowThisView()
        {
            Logger.WriteAppLog("[SchedulesListViewModel] show schedules list view");
            var buttonInfos = new List<ButtonInfo>();
            buttonInfos.Add(new ButtonInfo { Text = AppResources.ButtonText_Done, Command = GoHomeCommand, ButtonStyle = ButtonStyle.Primary });
            ParentViewModel.UpdateChildViewModel(this, buttonInfos);

            ParentViewModel.Description = AppResources.ManageSchedules;
            ParentViewModel.SubDescription = string.Empty;
        }

        private void ShowCreateNewScheduleView()
        {
            Logger.WriteAppLog("[ShowCreateNewScheduleView] >>>");
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Schedules.Create);

            // Passes no schedule id here, while the edit path passes the selected one.
            var createScheduleView = new CreateScheduleView(null);
            createScheduleView.ShowDialog();
        }

        private void ShowScheduleDetailsView(object param)
        {
            Logger.WriteAppLog("[ShowScheduleDetailsView] >>>");
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Schedules.View);

            // The command parameter is taken as the schedule id; this dialog is shown modeless,
            // unlike create and edit.
            new ScheduleDetailsDialog(param as string).Show();
        }

        private void EditScheduleDetailsView(object param)
        {
            Logger.WriteAppLog("[EditScheduleDetailsView] >>>");
            var scheduleId = param as string;
            var runningUploadJob = UploadService.Uploader.CurrentUploadJob;
            // Only the one currently running upload is checked; if it belongs to this schedule,
            // editing is refused with a warning naming the schedule.
            if (runningUploadJob != null && runningUploadJob.SchedulerId == scheduleId)
            {
                Logger.WriteAppLog("[EditScheduleDetailsView] Cannot edit as being used by a transfer");
                var scheduler = JobScheduler.Current.SchedulersInfo[scheduleId];
                var cannotEditDialog = new DialogBox(DialogType.Warning, AppResources.UnableToEditSchedule,
                    string.Format(AppResources.UnableToEditScheduleMsg, scheduler.Name),
                        "OK", false, null, true);
                cannotEditDialog.ShowDialog();
                return;
            }

            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Schedules.Edit);

            var createScheduleView = new CreateScheduleView(scheduleId);
            createScheduleView.ShowDialog();
        }

        /// <summary>
        /// Re-shows the list only for a message with the matching id whose state is EditSuccess or
        /// EditCanceled.
        /// </summary>
        private void HandleCreateScheduleMessage(CreateScheduleMessage message)
        {
            if (message.MessageId != _lastCreateScheduleMessageId)
            {
                return;
            }

            if (message.ScheduleState != ScheduleState.EditSuccess && message.ScheduleState != ScheduleState.EditCanceled)
            {
                return;
            }

            ShowThisView();
        }

        /// <summary>
        /// Takes the schedule id as the command parameter, looks up the schedule and collects every
        /// job in UploadJobs whose SchedulerId matches.
        /// </summary>
        public void DeleteCommandHandler(object param)
        {
            Logger.WriteAppLog("Delete schedule button clicked");
            var scheduleId = param as string;
            var scheduler = JobScheduler.Current.SchedulersInfo[scheduleId];

            var scheduledJobs = JobScheduler.Current.UploadJobs.Where(item => item.Value.SchedulerId == scheduleId).Select(item => item.Value).ToList();

            if (!CanDeleteTheScheduler(scheduledJobs))
            {
                Logger.WriteAppLog("cannot delete the schedule as it being used by ongoing transfer");
                var cannotDeleteDialog = new DialogBox(DialogType.Warning, AppResources.UnableToDeleteSchedule,
                    string.Format(AppResources.UnableToDeleteScheduleMsg, scheduler.Name), "OK", false, null, true);
                cannotDeleteDialog.ShowDialog();
                return;
            }

            // Only Pending and Recurring jobs are counted in the prompt and later cancelled; jobs
            // in any other state are left as they are.
            var pendingJobs = scheduledJobs.Where((job) => job.UploadJobState == UploadJobState.Pending || job.UploadJobState == UploadJobState.Recurring).ToList();
            var deleteDialog = new DialogBox(DialogType.Warning, AppResources.ConfirmDelete,
                GetDeleteConfirmationMessage(scheduler.Name, pendingJobs), AppResources.ConfirmDelete, true, AppResources.NoText, true);
            var result = deleteDialog.ShowDialog();
            // A dialog closed without an answer (null) counts as No.
            if (!result.HasValue || !result.Value)
            {
                return;
            }

            Logger.WriteAppLog("Deleting schedule.. - " + scheduler.Name);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Schedules.Delete);

            // The schedule is removed first, then its pending jobs are cancelled and the scheduler
            // is saved.
            RemoveSchedulerInfo(scheduleId);
            CancelPendingAndRecurringJobs(pendingJobs);
        }

        private bool CanDeleteTheScheduler(List<UploadJob> jobsWithThisSchedule)
        {
            // True when none of the jobs is Running; an empty list allows deletion.
            return jobsWithThisSchedule.Where((job) => job.UploadJobState == UploadJobState.Running).Count() == 0;
        }

        private string GetDeleteConfirmationMessage(string scheduleName, List<UploadJob> pendingJobs)
        {
            // With two pending jobs, for example, the longer message gets the count 2 and the
            // name; with none, the plain message gets only the name.
            string message = string.Format(AppResources.SureYouWantToDeleteSch, scheduleName);
            if (pendingJobs.Count != 0)
            {
                message = string.Format(AppResources.SureYouWantToDeleteSchPendingJobs, pendingJobs.Count, scheduleName);
            }
            return message;
        }

        private void RemoveSchedulerInfo(string scheduleId)
        {
            var scheduler = JobScheduler.Current.SchedulersInfo[scheduleId];
            JobScheduler.Current.RemoveScheduler(scheduler);
        }

        private void CancelPendingAndRecurringJobs(List<UploadJob> uploadJobs)
        {
            foreach (var uploadJob in uploadJobs)
            {
                // States are changed on the job objects in place and written once by Save after
                // the loop.
                uploadJob.UploadJobState = UploadJobState.Cancelled;
            }

            JobScheduler.Current.Save();
        }
    }
}
