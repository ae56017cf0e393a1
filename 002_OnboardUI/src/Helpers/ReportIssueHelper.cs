/*
 * Launches the separate issue reporter executable, passing the signed-in user's email (quoted) and
 * the logs-upload folder id from Globals as arguments. ReportCrash first writes the exception text
 * and a snapshot of the current process's memory, thread and CPU figures to crash.txt in the app
 * logs folder. It then adds that file name as a third argument. The folder id comes from whatever
 * EnvironmentManager.SetEnvironment last stored in Globals.
 */
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Onboard.UI.Views;
using MeldaRix.Sync.MigrationEngine;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Permissions;
using System.Text;
using Onboard.Utils;
using MeldaRix.Api.Client.Models;

namespace Onboard.UI.Helpers
{
    public static class ReportIssueHelper
    {
        /// <summary>
        /// Report an issue
        /// </summary>
        public static void ReportIssue()
        {
            string reporterArgs = QuoteArgument(UploadService.Uploader.User.Email)
                + " "
                + Globals.LogsUploadSharedFolderId;

            Process.Start("SFMT_IssueReporter.exe", reporterArgs);
        }

        /// <summary>
        /// Reports the crash.
        /// </summary>
        /// <param name="exception">Exception which has to be reported</param>
        public static void ReportCrash(Exception exception)
        {
            string crashFileName = "crash.txt";

            // Append is false, so each crash overwrites the previous crash.txt.
            using (var sw = new StreamWriter(Path.Combine(GlobalInfo.AppLogsFolder, crashFileName), false, Encoding.UTF8))
            {
                sw.WriteLine(exception.ToString());
                sw.WriteLine();
                sw.WriteLine();

                var proc = Process.GetCurrentProcess();
                // Dividing by 1024f cubed turns bytes into gigabytes as a float; for example,
                // 536870912 bytes prints as 0.5 GB.
                sw.WriteLine($"PagedMemorySize64: {proc.PagedMemorySize64 / (1024f * 1024 * 1024)} GB");
                sw.WriteLine($"PagedSystemMemorySize64: {proc.PagedSystemMemorySize64 / (1024f * 1024 * 1024)} GB");
                sw.WriteLine($"PeakWorkingSet64: {proc.PeakWorkingSet64 / (1024f * 1024 * 1024)} GB");
                sw.WriteLine($"VirtualMemorySize64: {proc.VirtualMemorySize64 / (1024f * 1024 * 1024)} GB");
                sw.WriteLine($"WorkingSet64: {proc.WorkingSet64 / (1024f * 1024 * 1024)} GB");
                sw.WriteLine($"Threads count: {proc.Threads.Count}");
                sw.WriteLine($"TotalProcessorTime: {proc.TotalProcessorTime}");
                sw.WriteLine($"UserProcessorTime: {proc.UserProcessorTime}");
            }

            string reporterArgs = QuoteArgument(UploadService.Uploader.User.Email)
                + " "
                + Globals.LogsUploadSharedFolderId
                + " "
                + crashFileName;

            Process.Start("SFMT_IssueReporter.exe", reporterArgs);
        }

        /// <summary>
        /// Wraps the value in double quotes so an email with spaces stays one argument. Inner
        /// quotes are removed, and trailing backslashes are trimmed so none sits right before the
        /// closing quote. Null becomes "". For example, ab\" becomes "ab".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }
    }
}
