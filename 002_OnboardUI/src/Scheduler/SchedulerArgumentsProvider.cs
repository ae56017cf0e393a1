/*
 * Holds the arguments received from the Windows scheduler in one static, settable property shared
 * across the process.
 */
namespace Onboard.UI.Scheduler
{
    internal static class SchedulerArgumentsProvider
    {
        #region Windows Scheduler variables

        public static SchedulerArguments ArgumentsFromWindowsScheduler { get; set; }

        #endregion Windows Scheduler variables
    }
}
