/*
 * Registers and removes Windows Task Scheduler tasks through its COM interfaces, all inside one
 * fixed two-level task folder. The constructor of the static Instance finds or creates that folder
 * chain, so the public methods open it by path without checking. Each public method creates and
 * connects its own service object. ScheduleWeeklyTask builds a definition, weekly trigger and exec
 * action and registers them by name; both delete methods go through a private helper that keeps
 * scheduler errors from reaching the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MeldaRix.Sync.MigrationEngine;
using TaskScheduler;

namespace Onboard.UI.Scheduler
{
    /// <summary>
    /// Singleton whose constructor makes sure the \MeldaRix\MeldaRix Migration Tool task folder
    /// exists, so every method below can look it up without checking.
    /// </summary>
    public class WindowsScheduler
    {
        /// <summary>
        /// Local time with no offset; GetTimeString applies the invariant culture so separators and
        /// digits do not follow regional settings.
        /// </summary>
        const string TriggerTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// Initialised when the class is first used, so the constructor's COM work runs then; an
        /// exception there surfaces as a TypeInitializationException.
        /// </summary>
        public static WindowsScheduler Instance = new WindowsScheduler();
        private WindowsScheduler()
        {
            CreateAppFolderInScheduler();
        }

        public void ScheduleWeeklyTask(string taskName, string targetExecutable, string[] arguments,
            Models.Time triggerTime, DayOfWeek day, TimeSpan triggerValidity, TaskPriority taskPriority)
        {
            TaskScheduler.TaskScheduler scheduler =
                (TaskScheduler.TaskScheduler)
                Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
            // Passing Type.Missing for server, user, domain and password connects to the local
            // machine under the current account.
            scheduler.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            ITaskDefinition task = scheduler.NewTask(0);
            task.RegistrationInfo.Author = "MeldaRix Migration Tool";
            task.RegistrationInfo.Description = "MeldaRix Migration Tool weekly trigger";
            task.RegistrationInfo.Date = GetTimeString(DateTime.Today);



            task.Settings.Priority = (int)taskPriority;
            task.Settings.Enabled = true;
            task.Settings.Hidden = false;
            task.Settings.ExecutionTimeLimit = "PT0S"; // infinite execution
            task.Settings.RunOnlyIfNetworkAvailable = true;

            // workaround for casting __ComObject to IWeeklyTrigger
            IWeeklyTrigger trigger = (IWeeklyTrigger)task.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY);
            DateTime now = DateTime.Now;
            // Start is today's date at the requested time, even if that time has passed;
            // out-of-range hour, minute or second makes this constructor throw
            // ArgumentOutOfRangeException.
            DateTime triggerStart = new DateTime(now.Year, now.Month, now.Day, triggerTime.Hour, triggerTime.Minute, triggerTime.Second);
            // Example: a 30-day validity with a 14:00 start stops the trigger 30 days later at
            // 14:00.
            DateTime triggerEnd = triggerStart.Add(triggerValidity);
            trigger.StartBoundary = GetTimeString(triggerStart);
            trigger.EndBoundary = GetTimeString(triggerEnd);


            // DaysOfWeek is a bit mask with bit n for DayOfWeek value n: Sunday (0) gives 1,
            // Monday (1) gives 2, Saturday (6) gives 64.
            trigger.DaysOfWeek = (Int16)(Math.Pow(2, (int)day));
            trigger.WeeksInterval = 1; // every week

            // workaround for casting __ComObject to IExecAction
            IExecAction execAction = (IExecAction)task.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
            execAction.Path = targetExecutable;
            StringBuilder argstosend = new StringBuilder();
            // Every argument is quoted and followed by one space, so the string ends with a trailing
            // space; backslashes before a quote or the end are doubled and quotes escaped, so the
            // program gets each argument back whole, spaces included.
            foreach (var item in arguments)
            {
                // Example: a"b becomes "a\"b", and C:\My Dir\ with its trailing backslash becomes
                // "C:\My Dir\\".
                argstosend.Append("\"" + Regex.Replace(Regex.Replace(item, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"");
                argstosend.Append(" ");
            }
            // For arguments -run and x y this gives "-run" "x y" followed by a space; an empty
            // array gives an empty string.
            execAction.Arguments = argstosend.ToString();

            // MELDARIX\\MeldaRix Migration Tool
            string taskFolder = "\\MeldaRix\\MeldaRix Migration Tool";
            // Relies on the constructor having created this folder; registration uses
            // create-or-update, so an existing task named taskName is replaced, and the
            // interactive-token logon runs it only while that user is logged on.
            var folder = scheduler.GetFolder(taskFolder);

            // supported TASK_LOGON_TYPE: TASK_LOGON_INTERACTIVE_TOKEN
            folder.RegisterTaskDefinition(taskName, task,
                (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE,
                    null, null, _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, "");
        }

        /// <summary>
        /// Opens the app folder and hands off to the private overload, so a task that does not
        /// exist is silently ignored.
        /// </summary>
        public void DeleteTask(string taskName)
        {
            ITaskService service =
                (ITaskService)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
            service.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            string taskFolder = "\\MeldaRix\\MeldaRix Migration Tool";
            ITaskFolder appTaskFolder = service.GetFolder(taskFolder);

            DeleteTask(taskName, appTaskFolder);
        }

        /// <summary>
        /// StartsWith here is case- and culture-sensitive: prefix Sync_ removes Sync_1 and Sync_A
        /// but not sync_1.
        /// </summary>
        public void DeleteTaskStartingWith(string taskPartialName)
        {
            ITaskService service =
                (ITaskService)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
            service.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            string taskFolder = "\\MeldaRix\\MeldaRix Migration Tool";
            ITaskFolder appTaskFolder = service.GetFolder(taskFolder);

            // A flags value of 0 leaves hidden tasks out, so a hidden task with a matching name is
            // not deleted.
            var tasks = appTaskFolder.GetTasks(0);
            foreach (IRegisteredTask item in tasks)
            {
                var taskName = item.Name;
                if (taskName.StartsWith(taskPartialName))
                {
                    DeleteTask(taskName, appTaskFolder);
                }
            }
        }

        /// <summary>
        /// No exception leaves this method: a missing task is ignored, while access denial and any
        /// other failure are only logged.
        /// </summary>
        void DeleteTask(string taskName, ITaskFolder taskFolder)
        {
            try
            {
                taskFolder.DeleteTask(taskName, 0);
            }
            catch (FileNotFoundException)
            {
                // cannot delete task because it is not there
            }
            catch(UnauthorizedAccessException)
            {
                Logger.WriteAppLog("[DeleteTask]: UnauthorizedAccessException");
            }
            catch (Exception ex)
            {
                Logger.WriteAppLog("[DeleteTask] exception: "+ ex.Message);
            }
        }

        // Private toolkit
        private void CreateAppFolderInScheduler()
        {
            ITaskService service =
                (ITaskService)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
            service.Connect(Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            // Walks down from the root: finds or creates the first-level folder, then the tool
            // folder inside it; name matches are exact and case-sensitive.
            ITaskFolder current = service.GetFolder("\\");
            var existingFolders = current.GetFolders(0);
            bool found = false;
            foreach (ITaskFolder item in existingFolders)
            {
                if (item.Name.Equals("MeldaRix"))
                {
                    found = true;
                    current = item;
                    break;
                }
            }
            if (!found)
            {
                current = current.CreateFolder("MeldaRix", Type.Missing);
            }

            var existingSubfolders = current.GetFolders(0);
            bool toolFolderFound = false;
            foreach (ITaskFolder item in existingSubfolders)
            {
                if (item.Name.Equals("MeldaRix Migration Tool"))
                {
                    toolFolderFound = true;
                    current = item;
                    break;
                }
            }
            if (!toolFolderFound)
            {
                current = current.CreateFolder("MeldaRix Migration Tool", Type.Missing);
            }
        }

        private string GetTimeString(DateTime dateTime)
        {
            return dateTime.ToString(TriggerTimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
