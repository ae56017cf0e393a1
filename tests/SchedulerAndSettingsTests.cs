/*
 * Tests JobScheduler and UploadJob as the program stores them, then the encrypted token and the
 * user settings store. The constructor and Dispose both empty the shared JobScheduler.Current and
 * save it. AddSchedule puts a ScheduleInfo with one slot on one day straight into SchedulersInfo,
 * and AddJob registers a data-only job with a fresh id, tied to that schedule or to none. Reading
 * back is checked by constructing a new JobScheduler, which loads what Save wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.Scheduler;
using Onboard.UI.ThirdPartySources.DiskFileSystem;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Onboard.Utils;
using Unity;
using Unity.Lifetime;
using Xunit;
using DayAccessInfo = Onboard.UI.Scheduler.DayAccessInfo;

namespace Onboard.Tests
{
    /// <summary>
    /// Jobs and schedules (JobScheduler, UploadJob) and the encrypted settings, as the program keeps them.
    /// </summary>
    public class SchedulerAndSettingsTests : IDisposable
    {
        /// <summary>
        /// The same process-wide instance the program uses, so Save writes to its real store.
        /// </summary>
        private readonly JobScheduler _scheduler = JobScheduler.Current;

        public SchedulerAndSettingsTests()
        {
            // The store is the program's own: start from an empty one.
            _scheduler.RemoveUploadJobs(_scheduler.UploadJobs.Values.ToList());
            _scheduler.SchedulersInfo.Clear();
            _scheduler.Save();
        }

        public void Dispose()
        {
            _scheduler.RemoveUploadJobs(_scheduler.UploadJobs.Values.ToList());
            _scheduler.SchedulersInfo.Clear();
            _scheduler.Save();
        }

        [Fact]
        public void JobsAndSchedulesAreReadBackAtTheNextStart()
        {
            ScheduleInfo schedule = AddSchedule(DateTime.Now.DayOfWeek, 0, 24);
            UploadJob job = AddJob(UploadJobType.Scheduled, schedule, DateTime.Now);
            // These changes come after AddUploadJob, and the explicit Save below is what writes
            // them.
            job.TransferDetail.FileTypesToIgnoreForTransfer.Add(".tmp");
            job.IsRecurrentJob = true;
            job.SourceFolderList.Add(new DiskFolder(new DirectoryInfo(Path.GetTempPath()), null));
            _scheduler.Save();

            // A new scheduler loads from the saved store, standing in for the program's next
            // start.
            var restarted = new JobScheduler();

            UploadJob loaded = restarted.UploadJobs[job.JobId];
            Assert.Equal(schedule.Id, loaded.SchedulerId);
            Assert.True(loaded.IsRecurrentJob);
            Assert.Equal(new DirectoryInfo(Path.GetTempPath()).FullName, loaded.SourceFolderList.Single().FullName);
            Assert.Contains(".tmp", loaded.TransferDetail.FileTypesToIgnoreForTransfer);
            // The loaded job is the same object in the dictionary and in the observable
            // collection.
            Assert.Same(loaded, restarted.UploadJobsObservableCollection.Single());
            Assert.Equal(24, restarted.SchedulersInfo[schedule.Id].AllTimeSlots[DateTime.Now.DayOfWeek].Single().EndHour);
        }

        [Fact]
        public void TheLongestWaitingJobThatItsScheduleLetsRunIsPicked()
        {
            DateTime now = DateTime.Now;
            ScheduleInfo open = AddSchedule(now.DayOfWeek, 0, 24);
            ScheduleInfo closed = AddSchedule(now.DayOfWeek, 0, 0);
            // The oldest job, three days back, has a 0–0 slot today, so its schedule never lets it
            // run.
            AddJob(UploadJobType.Scheduled, closed, now.AddDays(-3));
            AddJob(UploadJobType.Scheduled, open, now.AddDays(-2)).UploadJobState = UploadJobState.Complete;
            // This direct-start job is older than the recurring one, yet it is not the one picked.
            AddJob(UploadJobType.DirectStart, null, now.AddDays(-2));
            UploadJob recurring = AddJob(UploadJobType.Scheduled, open, now.AddDays(-1));
            recurring.UploadJobState = UploadJobState.Recurring;
            AddJob(UploadJobType.Scheduled, open, now);

            // The recurring job, one day back under an all-day schedule, beats the job scheduled
            // for now because it has waited longer.
            Assert.Same(recurring, _scheduler.GetUploadJobToRunNow());
        }

        [Fact]
        public void AJobRunsOnlyInsideTheTimeSlotsOfItsScheduleForToday()
        {
            DateTime now = DateTime.Now;
            short hour = (short)now.Hour;
            // A direct-start job with no schedule has no limit, which reads as TimeSpan.MaxValue.
            Assert.Equal(TimeSpan.MaxValue, AddJob(UploadJobType.DirectStart, null, now).GetDurationItCanRunForFromNow());

            UploadJob inSlot = AddJob(UploadJobType.Scheduled, AddSchedule(now.DayOfWeek, hour, (short)(hour + 1)), now);
            Assert.True(inSlot.IsJobAllowedNow());
            // For example, at 14:20 a 14–15 slot leaves 40 minutes. The expected value is taken
            // before the call, so the actual result can only be slightly smaller, which the 5 s
            // lower margin allows for.
            TimeSpan expected = TimeSpan.FromHours(hour + 1) - DateTime.Now.TimeOfDay;
            Assert.InRange(inSlot.GetDurationItCanRunForFromNow(), expected - TimeSpan.FromSeconds(5), expected);

            // A slot ends at its end hour, and another day's slots do not count today.
            Assert.False(AddJob(UploadJobType.Scheduled, AddSchedule(now.DayOfWeek, (short)(hour - 1), hour), now).IsJobAllowedNow());
            // A 0–0 slot never allows a run.
            Assert.False(AddJob(UploadJobType.Scheduled, AddSchedule(now.DayOfWeek, 0, 0), now).IsJobAllowedNow());
            // Slots only for tomorrow leave zero running time today.
            Assert.Equal(TimeSpan.Zero, AddJob(UploadJobType.Scheduled, AddSchedule(now.AddDays(1).DayOfWeek, 0, 24), now).GetDurationItCanRunForFromNow());
        }

        [Fact]
        public void AStateChangeReachesListenersAndTheSavedStore()
        {
            UploadJob job = AddJob(UploadJobType.DirectStart, null, DateTime.Now);
            var changed = new List<UploadJob>();
            // The handler is attached only around the call and removed in finally, so the shared
            // scheduler keeps no listener from this test.
            _scheduler.UploadJobStatusChanged += changed.Add;
            try
            {
                _scheduler.UpdateJobState(job, UploadJobState.Failed);
            }
            finally
            {
                _scheduler.UploadJobStatusChanged -= changed.Add;
            }

            Assert.Equal(new[] { job }, changed);
            // A freshly loaded scheduler sees Failed, so UpdateJobState also saved the store.
            Assert.Equal(UploadJobState.Failed, new JobScheduler().UploadJobs[job.JobId].UploadJobState);
        }

        [Fact]
        public void TheTokenIsKeptEncryptedAndSignOutDeletesIt()
        {
            IUnityContainer container = UnityContainerProvider.Current.UnityContainer;
            // Both providers are registered as container-controlled singletons, so each resolve of
            // an interface returns one instance.
            container.RegisterType<IEncryptionProvider, EncryptionProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICredentialStorageProvider, CredentialStorageProvider>(new ContainerControlledLifetimeManager());
            var storage = container.Resolve<ICredentialStorageProvider>();

            storage.StoreOAuthToken(new OAuthToken { AccessToken = "access-1234", RefreshToken = "refresh-5678", Subdomain = "acme" });

            // The file's raw bytes, read as UTF-8, must not contain the refresh token as plain
            // text.
            string stored = Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(GlobalInfo.ApplicationDataFolder, "OAuthToken.dat")));
            Assert.DoesNotContain("refresh-5678", stored);
            Assert.Equal("refresh-5678", storage.GetOAuthToken().RefreshToken);
            // Signing out through the uploader also deletes the stored token.
            UploadService.Uploader.DumpCredentials();
            Assert.Null(storage.GetOAuthToken());

            // The settings store's data version is written by its first save, so the one-time clean-up it guards
            // runs once.
            container.Resolve<IEncryptionProvider>().ProtectSettings("UserSettings", (byte[])null);
            ISettingsStore settings = SettingsStoreProvider.GetCurrentUserSettingsStore();
            Assert.Equal(DataVersion.NotSet, settings.DataVersion);
            settings.Save();
            // A second call reads back what Save wrote.
            Assert.NotEqual(DataVersion.NotSet, SettingsStoreProvider.GetCurrentUserSettingsStore().DataVersion);
        }

        private ScheduleInfo AddSchedule(DayOfWeek day, short startHour, short endHour)
        {
            // Put straight into the scheduler: registering Windows tasks is not for tests.
            var schedule = new ScheduleInfo { Id = Guid.NewGuid().ToString(), Name = "test" };
            // Only this one day gets a slot, and every other day has no entry.
            schedule.AllTimeSlots[day] = new List<DayAccessInfo> { new DayAccessInfo(startHour, endHour) };
            _scheduler.SchedulersInfo[schedule.Id] = schedule;
            return schedule;
        }

        private UploadJob AddJob(UploadJobType type, ScheduleInfo schedule, DateTime scheduleTime)
        {
            var job = new UploadJob(type, MigrationType.DataOnly)
            {
                JobId = Guid.NewGuid().ToString(),
                SchedulerId = schedule?.Id,
                ScheduleTime = scheduleTime,
                SourceFolderList = new List<ISourceFolder>(),
                TransferDetail = TransferDetail.GetEmptyInstance()
            };
            _scheduler.AddUploadJob(job);
            return job;
        }
    }
}
