using System.Diagnostics;

namespace Onboard.UI.Helpers
{
    public static class ProcessInfoHelper
    {
        /// <summary>
        /// Gets running instances of the supplied process
        /// </summary>
        /// <param name="processName">Name of the process to get running instances of</param>
        /// <returns>Array of running processes by the supplied process name</returns>
        public static Process[] GetRunningProcessByName(string processName)
        {
            // Takes the name without ".exe" and returns every matching process on the machine,
            // including this one.
            return Process.GetProcessesByName(processName);
        }

        /// <summary>
        /// Gets running instances of SFMigrationTool.exe in the current session
        /// </summary>
        /// <returns>Array of running enties of SFMigrationTool.exe in the current session</returns>
        public static Process[] GetRunningInstancesOfThisExecutable()
        {
            // The result includes this process, so another copy is running only when the length
            // exceeds one.
            return GetRunningProcessByName(Process.GetCurrentProcess().ProcessName);
        }
    }
}
