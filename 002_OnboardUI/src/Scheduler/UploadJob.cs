using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Onboard.UI.Scheduler
{
    /// <summary>
    /// One transfer: what goes where with which options, its state, and for a scheduled job the schedule whose
    /// time slots it may run in. Saved with the job store.
    /// </summary>
    [Serializable]
    public class UploadJob
    {
        private UploadJobState _uploadJobState = UploadJobState.Pending;

        public UploadJob()
        {
        }

        public UploadJob(UploadJobType uploadJobType, MigrationType migrationType)
        {
            UploadJobType = uploadJobType;
            MigrationType = migrationType;
        }

        public string JobId { get; set; }
        public UploadJobType UploadJobType { get; set; }
        public MigrationType MigrationType { get; set; }
        public string SchedulerId { get; set; }
        public DateTime ScheduleTime { get; set; }
        public bool IsRecurrentJob { get; set; }

        public string DestinationPathId { get; set; }
        public string DestinationPath { get; set; }
        public List<ISourceFolder> SourceFolderList { get; set; }
        public TransferDetail TransferDetail { get; set; }
        public bool UploadRootFolder { get; set; }
        public bool IgnoreFilesModifiedOnSF { get; set; }
        public bool UseLowerModifiedDate { get; set; }
        public bool UseUpperModifiedDate { get; set; }
        public DateTime LowerModifiedDate { get; set; }
        public DateTime UpperModifiedDate { get; set; }
        public bool MigrateMetadata { get; set; }

        public bool MigrateOwnership { get; set; }
        public bool MigrateUsersPermission { get; set; }
        public bool MigrateGroupsPermission { get; set; }
        public bool ProvisionUsers { get; set; }
        public bool CreateRootFolderForPermissionMigration { get; set; }
        public string RootFolderNameForPermissionMigration { get; set; }
        public AdCredentialsObject AdCredentials { get; set; }
        public ConcurrentDictionary<string, CurrentToNewSfAccount> AccountsNotPresentOnMeldarixList { get; set; }

        public string ReasonForFailure { get; set; }
        public string ActionToTakeAfterFailure { get; set; }

        /// <summary>
        /// Whether the job has ever run, so a resumed job keeps its counts.
        /// </summary>
        public bool HasStarted { get; private set; }

        /// <summary>
        /// When the job last started or stopped running.
        /// </summary>
        public DateTime LastRunTime { get; private set; }

        public UploadJobState UploadJobState
        {
            get { return _uploadJobState; }
            set
            {
                if (value == UploadJobState.Running || _uploadJobState == UploadJobState.Running)
                {
                    LastRunTime = DateTime.Now;
                }
                HasStarted |= value == UploadJobState.Running;
                _uploadJobState = value;
                UploadJobStateChanged?.Invoke(this);
            }
        }

        [field: NonSerialized]
        public event Action<UploadJob> UploadJobStateChanged;

        /// <summary>
        /// The schedule of a scheduled job, while it exists.
        /// </summary>
        public ScheduleInfo ScheduleInfo
        {
            get
            {
                ScheduleInfo scheduleInfo = null;
                if (SchedulerId != null)
                {
                    JobScheduler.Current.SchedulersInfo.TryGetValue(SchedulerId, out scheduleInfo);
                }
                return scheduleInfo;
            }
        }

        /// <summary>
        /// A direct job may always run; a scheduled one inside a time slot of its schedule for today.
        /// </summary>
        public bool IsJobAllowedNow()
        {
            return GetDurationItCanRunForFromNow() > TimeSpan.Zero;
        }

        /// <summary>
        /// How long the job may run from now: until the end of the current time slot of its schedule, zero outside
        /// every slot (or without its schedule), TimeSpan.MaxValue for a direct job, which has no window.
        /// </summary>
        public TimeSpan GetDurationItCanRunForFromNow()
        {
            if (UploadJobType == UploadJobType.DirectStart)
            {
                return TimeSpan.MaxValue;
            }
            List<DayAccessInfo> slots;
            DateTime now = DateTime.Now;
            if (ScheduleInfo == null || !ScheduleInfo.AllTimeSlots.TryGetValue(now.DayOfWeek, out slots))
            {
                return TimeSpan.Zero;
            }
            DayAccessInfo slot = slots.FirstOrDefault(s => !s.IsNoAccess && now.TimeOfDay >= TimeSpan.FromHours(s.StartHour) && now.TimeOfDay < TimeSpan.FromHours(s.EndHour));
            return slot == null ? TimeSpan.Zero : TimeSpan.FromHours(slot.EndHour) - now.TimeOfDay;
        }

        public string ToLogString()
        {
            return string.Format("Id: {0}, Type: {1}, Migration: {2}, State: {3}, Schedule: {4}, Recurrent: {5}, Sources: {6}, Destination: {7}",
                JobId, UploadJobType, MigrationType, UploadJobState, SchedulerId, IsRecurrentJob,
                SourceFolderList == null ? string.Empty : string.Join("; ", SourceFolderList.Select(folder => folder.DisplayName)), DestinationPath);
        }
    }
}
