/*
 * Tests the view models behind the job queue and schedule screens against the shared
 * JobScheduler.Current store. Each test empties that store in its constructor and again in Dispose
 * by removing every upload job, clearing the schedules and saving. Jobs enter through AddJob,
 * which registers them with the scheduler before setting their state, so a list view model sees
 * both the addition and the state change. The schedule tests drive CreateScheduleViewModel through
 * its Name setter and AddTimeSlotCommand, and they hand ScheduleDetailsViewModel the id of a
 * schedule placed directly in SchedulersInfo. The last test writes a permission-failure log and
 * then sends a ShowTransferDetailsMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Xunit;
using DayAccessInfo = Onboard.UI.Scheduler.DayAccessInfo;

namespace Onboard.Tests
{
    /// <summary>
    /// The rules behind the manage jobs and manage schedules screens that need no WPF: the queue's order, the
    /// schedule form's name and slot rules, and how a schedule reads day by day.
    /// </summary>
    public class ManageScreensTests : IDisposable
    {
        /// <summary>
        /// This is the process-wide scheduler, so jobs and schedules added here are what every view
        /// model in these tests reads, and Save writes them to the program's own store.
        /// </summary>
        private readonly JobScheduler _scheduler = JobScheduler.Current;

        public ManageScreensTests()
        {
            // Calling Dispose here clears whatever an earlier test or run left in the saved store,
            // so every test starts with no jobs and no schedules.
            Dispose();
        }

        public void Dispose()
        {
            _scheduler.RemoveUploadJobs(_scheduler.UploadJobs.Values.ToList());
            _scheduler.SchedulersInfo.Clear();
            _scheduler.Save();
        }

        [Fact]
        public void TheQueueListsJobsByStateThenByScheduleTime()
        {
            // The list is built before any job exists, so the assertions below also show that it
            // picks up jobs added to the scheduler afterwards.
            var list = new JobsListViewModel(new MessagingService());
            DateTime now = DateTime.Now;
            UploadJob complete = AddJob(UploadJobState.Complete, now.AddHours(-5));
            UploadJob pendingLate = AddJob(UploadJobState.Pending, now);
            UploadJob cancelled = AddJob(UploadJobState.Cancelled, now.AddHours(-4));
            UploadJob needsInput = AddJob(UploadJobState.NeedsInput, now.AddHours(1));
            UploadJob recurring = AddJob(UploadJobState.Recurring, now.AddHours(-3));
            UploadJob pendingEarly = AddJob(UploadJobState.Pending, now.AddHours(-1));
            UploadJob failed = AddJob(UploadJobState.Failed, now.AddHours(2));
            UploadJob running = AddJob(UploadJobState.Running, now.AddHours(3));

            // State decides first, in the order NeedsInput, Running, Failed, Pending, Recurring,
            // Cancelled, Complete, even though the schedule times run the other way. The two
            // Pending jobs tie on state and fall back to schedule time, so pendingEarly (now minus
            // 1 h) comes before pendingLate (now).
            Assert.Equal(new[] { needsInput, running, failed, pendingEarly, pendingLate, recurring, cancelled, complete }, list.UploadJobs);
            Assert.False(list.IsQueueEmpty);

            // A state change alone re-sorts the list.
            complete.UploadJobState = UploadJobState.NeedsInput;
            // The former complete job now shares NeedsInput with needsInput. Its time of now minus
            // 5 h is earlier than now plus 1 h, so it takes first place.
            Assert.Equal(new[] { complete, needsInput }, list.UploadJobs.Take(2));
        }

        [Fact]
        public void AScheduleNameLongerThan64CharactersShowsItsErrorWhileTyped()
        {
            // Only the name's setter: the save command's state machine holds the window, a WPF type Mono cannot load.
            var form = new CreateScheduleViewModel(new MessagingService(), null);

            // Sixty-five characters is one over the limit of 64 that the resource text is
            // formatted with, so the error appears. At exactly 64 the error becomes the empty
            // string, not null.
            form.Name = new string('a', 65);
            Assert.Equal(string.Format(AppResources.ScheduleNameLengthError, 64), form.NameLengthError);
            form.Name = new string('a', 64);
            Assert.Equal(string.Empty, form.NameLengthError);
        }

        [Fact]
        public void AFullDayOrNoAccessSlotBecomesTheDaysOnlySlot()
        {
            var form = new CreateScheduleViewModel(new MessagingService(), null);
            // The days run from Monday to Sunday, not in DayOfWeek's numeric order, which starts
            // at Sunday.
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday },
                form.AccessDaysList.Select(day => day.Day).ToArray());
            var monday = form.AccessDaysList[0];

            form.AddTimeSlotCommand.Execute(DayOfWeek.Monday);
            form.AddTimeSlotCommand.Execute(DayOfWeek.Monday);
            // The day starts with one slot, so two adds make three.
            Assert.Equal(3, monday.AccessSlotsList.Count);
            Assert.Equal(1, monday.AccessSlotsList[1].SelectedToHour.Hour);
            Assert.True(monday.AccessSlotsList[1].ShowTimeSelection);

            DaySlotInfo fullDay = monday.AccessSlotsList[1];
            fullDay.IsFullDayAccess = true;
            // Turning on full-day access removes Monday's other slots and leaves this same
            // instance as the only one.
            Assert.Same(fullDay, monday.AccessSlotsList.Single());
            Assert.False(monday.NewSlotLinkEnabled);
            Assert.False(fullDay.ShowTimeSelection);

            fullDay.IsFullDayAccess = false;
            Assert.True(monday.NewSlotLinkEnabled);
            Assert.True(fullDay.ShowTimeSelection);
            // Tuesday still has its single slot, so the full-day change touched only Monday.
            Assert.Single(form.AccessDaysList[1].AccessSlotsList);
        }

        [Fact]
        public void AScheduleReadsDayByDayAsHoursAllDayOrNoAccess()
        {
            var schedule = new ScheduleInfo { Id = Guid.NewGuid().ToString(), Name = "office hours" };
            schedule.AllTimeSlots[DayOfWeek.Monday] = new List<DayAccessInfo> { new DayAccessInfo(0, 9), new DayAccessInfo(12, 24) };
            schedule.AllTimeSlots[DayOfWeek.Tuesday] = new List<DayAccessInfo> { new DayAccessInfo(0, 24) };
            // A slot from 0 to 0 covers no hours.
            schedule.AllTimeSlots[DayOfWeek.Wednesday] = new List<DayAccessInfo> { new DayAccessInfo(0, 0) };
            _scheduler.SchedulersInfo[schedule.Id] = schedule;

            var details = new ScheduleDetailsViewModel(new MessagingService(), schedule.Id);

            // Only days that have entries in AllTimeSlots are listed, in weekday order from
            // Monday.
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday }, details.AccessInfoDetails.Select(day => day.Day).ToArray());
            // Hours read in 12-hour form: 0 is 12 AM, 9 is 9 AM, 12 is 12 PM and 24 wraps to 12
            // AM, with slots joined by ", ". A 0–24 slot reads as all day, and 0–0 reads as no
            // access.
            Assert.Equal(new[] { "12 AM - 9 AM, 12 PM - 12 AM", AppResources.AllDay, AppResources.NoAccess },
                details.AccessInfoDetails.Select(day => day.AccessText));
        }

        [Fact]
        public void AFinishedJobsSummaryShowsItsPermissionFailureLinkAtOnce()
        {
            // The summary is created and subscribed before the message is sent, so the change
            // notification raised while handling it is recorded.
            var summary = new PostMigrationSummaryViewModel(new MessagingService());
            var changed = new List<string>();
            summary.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            UploadJob job = AddJob(UploadJobState.Complete, DateTime.Now);
            // The log path comes from the job's log-file key with an empty second argument. The
            // file is given non-empty text, and the link is checked straight after Send because
            // MvvmLight's Send delivers synchronously.
            string permissionLog = Logger.GetPermissionFailureLogFilePath(job.TransferDetail.LogFileNameKey, string.Empty);
            Directory.CreateDirectory(Path.GetDirectoryName(permissionLog));
            File.WriteAllText(permissionLog, "Error in applying permissions.");

            Messenger.Default.Send(new ShowTransferDetailsMessage { UploadJob = job, ParentViewModel = new ParentBaseViewModel(new MessagingService()) });

            Assert.True(summary.FailedPermissionLinkVisible);
            Assert.Contains(nameof(summary.FailedPermissionLinkVisible), changed);
        }

        private UploadJob AddJob(UploadJobState state, DateTime scheduleTime)
        {
            // Each job gets a new GUID id, so jobs never collide in the scheduler's dictionary.
            var job = new UploadJob(UploadJobType.Scheduled, MigrationType.DataOnly)
            {
                JobId = Guid.NewGuid().ToString(),
                ScheduleTime = scheduleTime,
                SourceFolderList = new List<ISourceFolder>(),
                TransferDetail = TransferDetail.GetEmptyInstance()
            };
            _scheduler.AddUploadJob(job);
            // The state is set after the job is in the scheduler, so it replaces whatever the job
            // held when added, and the list sees a state change.
            job.UploadJobState = state;
            return job;
        }
    }
}
