using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Onboard.UI.Scheduler
{
    /// <summary>
    /// The upload jobs and the schedules, kept in the app data folder and loaded at the program's start.
    /// </summary>
    public class JobScheduler
    {
        private static readonly string StoreFilePath = Path.Combine(GlobalInfo.ApplicationDataFolder, "JobScheduler.dat");
        private static JobScheduler _current;
        // How long a schedule's weekly tasks keep firing after they are registered.
        private static readonly TimeSpan TaskValidity = TimeSpan.FromDays(10 * 365);

        public static JobScheduler Current
        {
            get { return _current ?? (_current = new JobScheduler()); }
        }

        /// <summary>
        /// Loads what was saved; a store that cannot be read is logged and the scheduler starts empty.
        /// </summary>
        internal JobScheduler()
        {
            UploadJobs = new Dictionary<string, UploadJob>();
            SchedulersInfo = new Dictionary<string, ScheduleInfo>();
            try
            {
                if (File.Exists(StoreFilePath))
                {
                    using (FileStream stream = File.OpenRead(StoreFilePath))
                    {
                        var saved = (Tuple<Dictionary<string, UploadJob>, Dictionary<string, ScheduleInfo>>)new BinaryFormatter().Deserialize(stream);
                        UploadJobs = saved.Item1;
                        SchedulersInfo = saved.Item2;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteAppLog("[JobScheduler] could not load the saved jobs and schedules: {0}", ex);
            }
            UploadJobsObservableCollection = new ObservableCollection<UploadJob>(UploadJobs.Values);
            SchedulersInfoObservableCollection = new ObservableCollection<ScheduleInfo>(SchedulersInfo.Values);
            foreach (UploadJob job in UploadJobs.Values)
            {
                job.UploadJobStateChanged += RaiseUploadJobStatusChanged;
            }
        }

        public IDictionary<string, UploadJob> UploadJobs { get; private set; }
        public ObservableCollection<UploadJob> UploadJobsObservableCollection { get; }
        public IDictionary<string, ScheduleInfo> SchedulersInfo { get; private set; }
        public ObservableCollection<ScheduleInfo> SchedulersInfoObservableCollection { get; }

        /// <summary>
        /// A job's state changed.
        /// </summary>
        public event Action<UploadJob> UploadJobStatusChanged;

        /// <summary>
        /// A schedule was edited.
        /// </summary>
        public event Action<ScheduleInfo> SchedulerUpdated;

        public void AddUploadJob(UploadJob uploadJob)
        {
            UploadJobs[uploadJob.JobId] = uploadJob;
            UploadJobsObservableCollection.Add(uploadJob);
            uploadJob.UploadJobStateChanged += RaiseUploadJobStatusChanged;
            Save();
        }

        public void RemoveUploadJobs(List<UploadJob> uploadJobs)
        {
            foreach (UploadJob uploadJob in uploadJobs)
            {
                uploadJob.UploadJobStateChanged -= RaiseUploadJobStatusChanged;
                UploadJobs.Remove(uploadJob.JobId);
                UploadJobsObservableCollection.Remove(uploadJob);
            }
            Save();
        }

        public void UpdateJobState(UploadJob uploadJob, UploadJobState uploadJobState)
        {
            uploadJob.UploadJobState = uploadJobState;
            Save();
        }

        /// <summary>
        /// The job's time slot is over: it waits for the next one.
        /// </summary>
        public void PauseUploadJob(UploadJob uploadJob)
        {
            UpdateJobState(uploadJob, UploadJobState.Pending);
        }

        /// <summary>
        /// The longest-waiting scheduled job (pending, or recurrent) that its schedule lets run now, or null.
        /// </summary>
        public UploadJob GetUploadJobToRunNow()
        {
            return UploadJobs.Values
                .Where(job => job.UploadJobType == UploadJobType.Scheduled
                    && (job.UploadJobState == UploadJobState.Pending || job.UploadJobState == UploadJobState.Recurring)
                    && job.IsJobAllowedNow())
                .OrderBy(job => job.ScheduleTime)
                .FirstOrDefault();
        }

        /// <summary>
        /// When a job last started or stopped running; DateTime.MinValue when none has run.
        /// </summary>
        public DateTime GetLatestUploadJobTime()
        {
            return UploadJobs.Values.Select(job => job.LastRunTime).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        /// <summary>
        /// A new job that starts at once, with no schedule; the caller adds it.
        /// </summary>
        public UploadJob GetDirectUploadJob(MigrationType migrationType, string destinationId, string destinationPath, IEnumerable<ISourceFolder> sourceFolderList, TransferDetail transferDetail)
        {
            return new UploadJob(UploadJobType.DirectStart, migrationType)
            {
                JobId = Guid.NewGuid().ToString(),
                ScheduleTime = DateTime.Now,
                DestinationPathId = destinationId,
                DestinationPath = destinationPath,
                SourceFolderList = sourceFolderList.ToList(),
                TransferDetail = transferDetail
            };
        }

        public void AddScheduler(ScheduleInfo scheduleInfo)
        {
            ScheduleWindowsTasks(scheduleInfo);
            SchedulersInfo[scheduleInfo.Id] = scheduleInfo;
            SchedulersInfoObservableCollection.Add(scheduleInfo);
            Save();
        }

        public void UpdateScheduler(ScheduleInfo scheduleInfo)
        {
            ScheduleWindowsTasks(scheduleInfo);
            // Taken out and put back, so that the lists bound to the collection rebuild its row with the new name; a
            // replace by the same instance would keep the old row.
            int index = SchedulersInfoObservableCollection.IndexOf(SchedulersInfo[scheduleInfo.Id]);
            SchedulersInfoObservableCollection.RemoveAt(index);
            SchedulersInfoObservableCollection.Insert(index, scheduleInfo);
            SchedulersInfo[scheduleInfo.Id] = scheduleInfo;
            Save();
            SchedulerUpdated?.Invoke(scheduleInfo);
        }

        public void RemoveScheduler(ScheduleInfo scheduleInfo)
        {
            WindowsScheduler.Instance.DeleteTaskStartingWith(scheduleInfo.Id);
            SchedulersInfo.Remove(scheduleInfo.Id);
            SchedulersInfoObservableCollection.Remove(scheduleInfo);
            Save();
        }

        public void Save()
        {
            var saved = Tuple.Create(new Dictionary<string, UploadJob>(UploadJobs), new Dictionary<string, ScheduleInfo>(SchedulersInfo));
            using (FileStream stream = File.Create(StoreFilePath))
            {
                new BinaryFormatter().Serialize(stream, saved);
            }
        }

        /// <summary>
        /// Replaces the schedule's Windows tasks (named by its id) with one weekly task per time slot that starts
        /// "onboard.exe start-transfer &lt;id&gt;" at the slot's start; a no-access slot gets none.
        /// </summary>
        private void ScheduleWindowsTasks(ScheduleInfo scheduleInfo)
        {
            WindowsScheduler.Instance.DeleteTaskStartingWith(scheduleInfo.Id);
            foreach (KeyValuePair<DayOfWeek, List<DayAccessInfo>> day in scheduleInfo.AllTimeSlots)
            {
                foreach (DayAccessInfo slot in day.Value.Where(s => !s.IsNoAccess))
                {
                    WindowsScheduler.Instance.ScheduleWeeklyTask(scheduleInfo.Id + "_" + day.Key + "_" + slot.StartHour, Assembly.GetEntryAssembly().Location,
                        new[] { "start-transfer", scheduleInfo.Id }, new Models.Time(slot.StartHour), day.Key, TaskValidity, TaskPriority.NormalPriority);
                }
            }
        }

        private void RaiseUploadJobStatusChanged(UploadJob uploadJob)
        {
            UploadJobStatusChanged?.Invoke(uploadJob);
        }
    }
}
