using System.ComponentModel;

namespace Onboard.UI.Scheduler
{
    /// <summary>
    /// Description text is what users see; members are also mapped to analytics transfer types.
    /// </summary>
    public enum MigrationType
    {
        /// <summary>
        /// Maps to TransferType.Data in analytics.
        /// </summary>
        [Description("Data Only")]
        DataOnly,

        /// <summary>
        /// Maps to TransferType.DataPersonal.
        /// </summary>
        [Description("Data + Permissions (Map to Personal Folders)")]
        WithOwnershipToPersonalFolders,

        /// <summary>
        /// Maps to TransferType.DataShared.
        /// </summary>
        [Description("Data + Permissions (Map to Shared Folders)")]
        WithOwnershipToSharedFolders
    }

    /// <summary>
    /// How much ownership data to transfer; NotSet is the default.
    /// </summary>
    public enum PermissionMigrationType
    {
        NotSet,
        OnlyOwnership,
        OwnershipWithPermission
    }

    /// <summary>
    /// States of a schedule edit.
    /// </summary>
    public enum ScheduleState
    {
        Edit,
        EditSuccess,
        EditCanceled,
        /// <summary>
        /// Asks for the create-schedule screen inside the parent view.
        /// </summary>
        CreateSchedule
    }

    /// <summary>
    /// Values are fixed and leave gaps, so they must not be renumbered.
    /// </summary>
    public enum TaskPriority
    {
        /// <summary>
        /// A base priority class for a process that indicates a process whose threads run at a priority level higher than any other priority, including system threads.
        /// Applications using this priority class can quickly consume all available CPU cycles and memory.
        /// If all available CPU cycles are used and memory is being paged to disk, it may not be possible to regain control from the computer without restarting it.
        /// Note   REALTIME_PRIORITY_CLASS must be used with caution, if at all.
        /// </summary>
        /// <remarks>Use of REALTIME_PRIORITY_CLASS can cause deadlock</remarks>
        RealtimePriority = 0,

        /// <summary>
        /// A base priority class for a process that indicates a process performing time-critical tasks that must be executed immediately. The threads of the process preempt the threads of normal or idle priority class processesAn example is the Task List, which must respond quickly when called by the user, regardless of the load on the operating system.
        /// Use extreme care when using the high-priority class, because a high-priority class application can use nearly all available CPU time
        /// </summary>
        HighPriority = 1,

        /// <summary>
        /// A base priority class for a process that has a priority above NORMAL_PRIORITY_CLASS but below the HIGH_PRIORITY_CLASS
        /// Windows Vista and Windows XP:  This value is not supported until Windows Vista and Windows XP SP1.
        /// <note type="caution">ABOVE_NORMAL_PRIORITY_CLASS requires that the calling process have the SE_INC_BASE_PRIORITY_NAME privilege.</note>
        /// </summary><remarks>ABOVE_NORMAL_PRIORITY_CLASS requires the SE_INC_BASE_PRIORITY_NAME privilege</remarks>
        AboveNormalPriority = 2,

        /// <summary>
        /// A base priority class for a process that has no special scheduling needs.
        /// </summary>
        NormalPriority = 4,

        /// <summary>
        /// A base priority class for a process that has a priority above the idle priority class but below NORMAL_PRIORITY_CLASS.
        /// </summary>
        BelowNormalPriority = 7,

        /// <summary>
        /// A base priority class for a process whose threads run only when the system is idle and are preempted by the threads of any process running in a higher priority class An example is a screen saver. The idle priority class is inherited by child processes.
        /// </summary>
        IdlePriority = 9
    }

    /// <summary>
    /// Values are set explicitly so stored states keep their meaning; NeedsInput sits apart at 100.
    /// </summary>
    public enum UploadJobState
    {
        Running = 0,
        Pending = 1,
        Cancelled = 2,
        Complete = 3,
        Failed = 4,
        Recurring = 5,
        /// <summary>
        /// Kept away from the ordinary run states.
        /// </summary>
        NeedsInput = 100
    }

    /// <summary>
    /// Whether a job is run on a schedule or starts straight away.
    /// </summary>
    public enum UploadJobType
    {
        Scheduled,
        DirectStart,
        /// <summary>
        /// A job whose type is not known; it cannot be restarted.
        /// </summary>
        Unknown
    }
}
