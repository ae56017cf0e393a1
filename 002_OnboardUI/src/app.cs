/*
 * Starts the WPF application and decides which kind of launch it is. A launch with no arguments
 * starts normally, and a "start-transfer" launch from the Windows task scheduler passes its one id
 * on to the copy that is already running, if there is one. A named mutex keeps a single copy in
 * charge, and later copies send a packet over a pipe to the running copy and then exit. The copy
 * in charge runs a fixed sequence: log machine details, read app.config into Config, restore
 * backed-up data files, fill the Unity container, pick an environment, maybe launch the updater,
 * then log in. Steps share state through the static mutex, Config, Globals, EnvironmentManager and
 * SchedulerArgumentsProvider.
 */
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Onboard.UI.Controls.ViewModels;
using Onboard.UI.Helpers;
using Onboard.UI.Helpers.Cleanup;
using Onboard.UI.Pipes;
using Onboard.UI.Pipes.Packets;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;
using Onboard.UI.ViewModels;
using Onboard.UI.Views;
using Onboard.Utils;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Helpers;
using Unity;
using Unity.Lifetime;

namespace Onboard.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static, so it is created once per process when App is first used; the name is
        /// system-wide, so every copy of the executable opens the same mutex, and only the copy
        /// that creates it gets initial ownership.
        /// </summary>
        static Mutex mutex = new Mutex(true, "8A7109FB-CE8C-4ADA-84A7-2A499AF86459");

        /// <summary>
        /// Dispatches on the command line: no arguments gives a normal interactive start, a first
        /// argument of "start-transfer" in any letter case gives a scheduled start, and anything
        /// else shows an error and exits.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string[] args = e.Args;
            if (args.Length == 0)
            {
                await HandleNormalStart(e, false);
            }
            else
            {
                // Start the app from scheduler arguments, when run by windows scheduler 
                if (args[0].Equals("start-transfer", StringComparison.OrdinalIgnoreCase))
                {
                    // Drops the "start-transfer" word, so {"start-transfer", "abc"} becomes
                    // {"abc"}.
                    string[] schedulerArguments = new string[args.Length - 1];
                    Array.Copy(args, 1, schedulerArguments, 0, args.Length - 1);
                    await HandleStartFromScheduler(schedulerArguments, e);
                }
                else
                {
                    // No logger has been initialized on this path, so the dialog is the only
                    // record of the bad arguments.
                    var dialog = new DialogBox(DialogType.Error, Onboard.UI.Resources.AppResources.ErrorText, Onboard.UI.Resources.AppResources.InvalidArgsPassed, "OK");
                    dialog.ShowDialog();
                    Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// autoStart is true only when reached from HandleStartFromScheduler; it selects the last
        /// used environment and skips the updater.
        /// </summary>
        private async Task HandleNormalStart(StartupEventArgs e, bool autoStart = false)
        {
            Logger.InitializeAppLogger("Migration Tool", "SFMT");
            Globals.IsAppAutoStarted = autoStart;
            await Logger.WriteAppLog("App starting.. Version: " + VersionHelper.GetAppVersionString());
            await Logger.WriteAppLog("Culture: " + Thread.CurrentThread.CurrentCulture.ToString());
            await Logger.WriteAppLog(string.Format("App auto-started: {0}", autoStart));
            // A zero timeout makes this a non-blocking test: it succeeds at once for the copy
            // holding the mutex and fails at once while another copy holds it.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {

                LogMachineInfo();
                Initialization.InitializeNetworkSettings();
                // Must precede StartAutoUpdate, which reads Config.UpgradeUrl set here.
                ReadConfig();
                UseConfigBackupIfThere();
                // Must precede Run, which resolves WebView2Service and LoginWindowFactory from the
                // container registered here.
                SetupDependencies();

                bool isDevTesting = Globals.IsDevTestingMode();
                SetupEnvironment(isDevTesting, autoStart);
                // SetupEnvironment has already shut the app down when no environment was chosen.
                if (EnvironmentManager.SelectedEnvironment == null)
                {
                    return;
                }

                if (!autoStart)
                {
                    // Only interactive starts launch the updater; scheduled starts go straight to
                    // login.
                    StartAutoUpdate(isDevTesting);
                }

                await Run(e);

                // Not awaited, so cleanup runs alongside the login window.
                CleanupHelper.StartCleanupAsync();
            }
            else
            {
                // This copy does not hold the mutex, so it asks the running copy to show its
                // window and then exits.
                await Logger.WriteAppLog("Another instance is already running.");
                await Logger.WriteAppLog("Number of processes with this name: {0}", ProcessInfoHelper.GetRunningInstancesOfThisExecutable().Length);
                await Logger.WriteAppLog("sending show window packet ...");
                PacketSender.SendPacketOverPipe(new ShowWindowPacket());
                await Logger.WriteAppLog("Sent ShowWindowPacket. Closing this instance.");
                Logger.CloseAppLog();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Expects exactly one argument, the scheduler id; any other count exits silently, before
        /// any logging starts.
        /// </summary>
        private async Task HandleStartFromScheduler(string[] schedulerArguments, StartupEventArgs eventArgs)
        {
            if (schedulerArguments.Length != 1)
            {
                Application.Current.Shutdown();
                return;
            }
            var arguments = new SchedulerArguments
            {
                SchedulerId = schedulerArguments[0]
            };

            // Stored before the instance check because Run later reads it to choose automatic
            // login over the login UI.
            SchedulerArgumentsProvider.ArgumentsFromWindowsScheduler = arguments;
            var instances = ProcessInfoHelper.GetRunningInstancesOfThisExecutable();
            var instancesCount = instances.Length;
            // The count includes this process: 1 means no other copy, and more means another copy
            // to hand the arguments to.
            if (instancesCount == 1)
            {
                // Runs the full normal start with autoStart true, so the mutex check still
                // applies.
                await HandleNormalStart(eventArgs, true);
            }
            else
            {
                // HandleNormalStart is not called on this branch, so the log has to be opened
                // here.
                Logger.InitializeAppLogger("Migration Tool", "SFMT");
                await Logger.WriteAppLog("App starting.. Version: " + VersionHelper.GetAppVersionString());
                await Logger.WriteAppLog("App instance already running, sending scheduler arguments.");
                // The running copy receives the scheduler id through this packet instead of a
                // second copy starting a transfer.
                PacketSender.SendPacketOverPipe(new SchedulerArgumentsPacket
                {
                    SchedulerArguments = arguments
                });
                await Logger.WriteAppLog("Sent the arguments.");
                Logger.CloseAppLog();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Launches the separate updater with the command line "&lt;process id&gt; &lt;URL-encoded
        /// upgrade URL&gt;"; for example, process 4120 and an upgrade path of "a b/c" give "4120
        /// a+b%2fc".
        /// </summary>
        private void StartAutoUpdate(bool isDevTesting)
        {
            Assembly thisAssemblyObject = Assembly.GetExecutingAssembly();
            Process thisProcessObect = Process.GetCurrentProcess();
            StringBuilder autoUpdateArgsStringBuilder = new StringBuilder();

            Logger.WriteAppLog("Starting auto updater. Passing this process id of {0}", thisProcessObect.Id);

            // The updater is looked for beside this assembly; when it is missing the method only
            // logs and the app continues without updating.
            String autoUpdateFilePath = Path.Combine(Path.GetDirectoryName(thisAssemblyObject.Location), "SFMTAutoUpdate.exe");
            if (!File.Exists(autoUpdateFilePath))
            {
                Logger.WriteAppLog("[StartAutoUpdate] - Failed to find auto update at {0}", autoUpdateFilePath);
                return;
            }

            autoUpdateArgsStringBuilder.Append(thisProcessObect.Id.ToString());
            string upgradePath = string.Empty;
            // A non-blank upgradeurl from app.config overrides Globals.UpgradeUrl only in
            // dev-testing mode; otherwise, and when it is blank, Globals.UpgradeUrl is used.
            if (isDevTesting && !string.IsNullOrWhiteSpace(Config.UpgradeUrl))
            {
                upgradePath = Config.UpgradeUrl;
            }
            else
            {
                upgradePath = Globals.UpgradeUrl;
            }

            autoUpdateArgsStringBuilder.Append(" " + System.Web.HttpUtility.UrlEncode(upgradePath, Encoding.Default));
            Logger.WriteAppLog("[StartAutoUpdate] - Passing the following args to SFMTAutoUpdate: {0}", autoUpdateArgsStringBuilder.ToString());
            // Started without waiting; the process id passed first tells the updater which process
            // launched it.
            Process.Start(Path.Combine(Path.GetDirectoryName(thisAssemblyObject.Location), "SFMTAutoUpdate.exe"), autoUpdateArgsStringBuilder.ToString());
        }

        private void SetupDependencies()
        {
            // MvvmLight's DispatcherHelper stores the dispatcher of the calling thread, so this
            // has to run on the UI thread before view models that use it are created.
            DispatcherHelper.Initialize();

            //unity config here
            UnityContainerProvider.Current.UnityContainer.RegisterType<ActiveDirectoryWrapper>(new ContainerControlledLifetimeManager());
            // ContainerControlledLifetimeManager makes each of these a single instance per
            // container, handed out on every Resolve.
            UnityContainerProvider.Current.UnityContainer.RegisterType<IEncryptionProvider, EncryptionProvider>(new ContainerControlledLifetimeManager());
            UnityContainerProvider.Current.UnityContainer.RegisterType<ICredentialStorageProvider, CredentialStorageProvider>(new ContainerControlledLifetimeManager());
            UnityContainerProvider.Current.UnityContainer.RegisterType<System.IO.Abstractions.IFileSystem, System.IO.Abstractions.FileSystem>(new ContainerControlledLifetimeManager());
            // No lifetime manager here, so every resolve builds a new FolderTreeViewModel, using
            // the constructor that takes a MessagingService.
            UnityContainerProvider.Current.UnityContainer.RegisterType<FolderTreeViewModel>(new Unity.Injection.InjectionConstructor(typeof(MessagingService)));
            UnityContainerProvider.Current.UnityContainer.RegisterType<MessagingService>(new ContainerControlledLifetimeManager());
            UnityContainerProvider.Current.UnityContainer.RegisterType<WebView2Service>(new ContainerControlledLifetimeManager());
            // RegisterType returns the container, so the chained Resolve creates each singleton
            // view model now rather than on first use.
            UnityContainerProvider.Current.UnityContainer.RegisterType<UploadViewModel>(new ContainerControlledLifetimeManager()).Resolve<UploadViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<TransferJobConfigViewModel>(new ContainerControlledLifetimeManager()).Resolve<TransferJobConfigViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<ManageJobsViewModel>(new ContainerControlledLifetimeManager()).Resolve<ManageJobsViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<PostMigrationSummaryViewModel>(new ContainerControlledLifetimeManager()).Resolve<PostMigrationSummaryViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<ManageSchedulesViewModel>(new ContainerControlledLifetimeManager()).Resolve<ManageSchedulesViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<PendingJobDetailsViewModel>(new ContainerControlledLifetimeManager()).Resolve<PendingJobDetailsViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<HomeViewModel>(new ContainerControlledLifetimeManager()).Resolve<HomeViewModel>();
            UnityContainerProvider.Current.UnityContainer.RegisterType<Main>(new ContainerControlledLifetimeManager());
            // Main is created eagerly as well, after the view models it may depend on have been
            // built.
            UnityContainerProvider.Current.UnityContainer.Resolve<Main>();
            Ioc.Setup();
        }

        /// <summary>
        /// Releases the Mutex object, ensuring that other instances can run.
        /// </summary>
        public static void ReleaseSingleInstanceMutex()
        {
            mutex.Close();
        }

        /// <summary>
        /// With appAutoStart the last environment selected is reused, falling back to Live when
        /// none is stored, and no shutdown check is made on that branch.
        /// </summary>
        public static void SetupEnvironment(bool isDevTesting, bool appAutoStart)
        {
            if (appAutoStart)
            {
                Helpers.Environment? lastSelectedEnv = EnvironmentManager.GetLastSelectedEnv();
                EnvironmentManager.SetEnvironment(lastSelectedEnv ?? Helpers.Environment.Live);
            }
            else
            {
                if (isDevTesting)
                {
                    // Allow the user to setup the server
                    var dialog = new SetupServerDialog();
                    // In dev-testing mode the environment comes from this dialog, which can leave
                    // SelectedEnvironment null, as the check below allows.
                    dialog.ShowDialog();
                }
                else
                {
                    EnvironmentManager.SetEnvironment(Helpers.Environment.Live);
                }

                if (EnvironmentManager.SelectedEnvironment == null)
                {
                    Logger.WriteAppLog("no environment selected, so closing the app");
                    // Shutdown does not stop this method; it goes on to close the log and returns,
                    // and HandleNormalStart then returns on the same null check.
                    Application.Current.Shutdown();

                    Logger.CloseAppLog();
                }
                else
                {
                    Logger.WriteAppLog(String.Format("Selected environment: {0}", EnvironmentManager.SelectedEnvironment));
                }
            }
        }

        /// <summary>
        /// Clears the WebView2Service's data before any login window exists, then signs in:
        /// interactively for normal starts, or silently for scheduled starts with the login UI as
        /// fallback.
        /// </summary>
        private async Task Run(StartupEventArgs e)
        {
            await Logger.WriteAppLog("Clearing WebView2 cache...");

            var webView2Service = UnityContainerProvider.Current.UnityContainer.Resolve<WebView2Service>();

            await Logger.WriteAppLog("Cleared WebView2 cache");

            webView2Service.ClearData();

            // LoginWindowFactory is not registered in SetupDependencies; Unity builds concrete
            // types on request.
            var windowFactory = UnityContainerProvider.Current.UnityContainer.Resolve<LoginWindowFactory>();
            var mainWindow = windowFactory.GetLoginWindow();

            // Set MainWindow so exceptions before window.Show() are still displayed.
            Current.MainWindow = (Window)mainWindow;

            if (SchedulerArgumentsProvider.ArgumentsFromWindowsScheduler == null)
            {
                mainWindow.LoginUsingUI();
            }
            else
            {
                // A failed silent login still shows the login UI, so a scheduled start never ends
                // with no window.
                var loggedIn = await mainWindow.TryAutoLoginWithoutUI();
                if (!loggedIn)
                {
                    mainWindow.LoginUsingUI();
                }
            }
        }

        /// <summary>
        /// Loads app.config into Config; each numeric or boolean key changes Config only when it
        /// parses, so a missing key or a value such as "5s" keeps the value Config already holds,
        /// while "5000" sets 5000.
        /// </summary>
        private void ReadConfig()
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            // Verbose logging is on no matter what app.config says.
            Config.VerboseLogging = true;
            Config.UpgradeUrl = appSettings["upgradeurl"];
            int jobInterval;
            if (Int32.TryParse(appSettings["jobIntervalInMs"], out jobInterval))
            {
                Config.JobIntervalInMs = jobInterval;
            }

            int recurringJobDelayInMs;
            if (Int32.TryParse(appSettings["recurringJobDelayInMs"], out recurringJobDelayInMs))
            {
                Config.RecurringJobDelayInMs = recurringJobDelayInMs;
            }

            int httpTimeout;
            if (Int32.TryParse(appSettings["httpTimeout"], out httpTimeout))
            {
                Config.HttpTimeoutMS = httpTimeout;
            }

            int uploadThreads;
            if (Int32.TryParse(appSettings["uploadThreads"], out uploadThreads))
            {
                Config.NumUploaderThreads = uploadThreads;
            }

            int initialUploadPartSizeBytes;
            if (Int32.TryParse(appSettings["initialUploadPartSizeBytes"], out initialUploadPartSizeBytes))
            {
                Config.InitialUploaderPartSizeBytes = initialUploadPartSizeBytes;
            }

            int maxUploadPartSizeBytes;
            if (Int32.TryParse(appSettings["maxUploadPartSizeBytes"], out maxUploadPartSizeBytes))
            {
                Config.MaxUploaderPartSizeBytes = maxUploadPartSizeBytes;
            }

            bool useWebView2;
            if (bool.TryParse(appSettings["useWebView2"], out useWebView2))
            {
                Config.UseWebView2 = useWebView2;
            }

            bool test;
            // The short-circuit needs all of these: settings present, "test" parsing as true, and
            // both "subdomain" and "appcontrolplane" present; if any fails, UseConfig is false and
            // the keys below are not read.
            if (!appSettings.HasKeys() ||
                !Boolean.TryParse(appSettings["test"], out test) ||
                !test ||
                appSettings["subdomain"] == null ||
                appSettings["appcontrolplane"] == null)
            {
                Config.UseConfig = false;
                return;
            }

            Config.UseConfig = true;
            Config.AppControlPlane = appSettings["appcontrolplane"];
            Config.SubDomain = appSettings["subdomain"];
            // "username" is optional, so Config.Username can be null while UseConfig is true.
            Config.Username = appSettings["username"];

            bool foldersOnly;
            if (bool.TryParse(appSettings["foldersonly"], out foldersOnly))
            {
                Config.FoldersOnly = foldersOnly;
            }
        }

        /// <summary>
        /// Copies every top-level file from the backup folder into the app data folder, overwriting
        /// files of the same name, then deletes the backup folder.
        /// </summary>
        private void UseConfigBackupIfThere()
        {
            Logger.WriteAppLog("UseConfigBackupIfThere >>>");

            string appDataFolder = GlobalInfo.ApplicationDataFolder;

            DirectoryInfo backupDir = new DirectoryInfo(GlobalInfo.BackupApplicationDataFolder);
            if (backupDir.Exists)
            {
                foreach (FileInfo fileInfo in backupDir.EnumerateFiles())
                {
                    try
                    {
                        // A file that fails to copy is logged and skipped, so one failure does not
                        // stop the rest.
                        fileInfo.CopyTo(Path.Combine(appDataFolder, fileInfo.Name), true);
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteAppLog("Error in copying file " + fileInfo.Name + String.Format(" SFMT app data folder. Exception: {0}", ex));
                    }
                }

                try
                {
                    // Runs even after failed copies, so a file that failed to copy is removed with
                    // the folder.
                    FileFolderHelper.DeleteDirectory(backupDir);
                }
                catch
                {
                    Logger.WriteAppLog("Error in deleting backup folder");
                }
            }
        }

        /// <summary>
        /// Log machine info (CPU, RAM, OS version etc) for debugging app crashes.
        /// </summary>
        private void LogMachineInfo()
        {
            Logger.WriteAppLog("");
            Logger.WriteAppLog("");

            Logger.WriteAppLog("Is64BitOperatingSystem: " + String.Format("{0}", System.Environment.Is64BitOperatingSystem));
            Logger.WriteAppLog("Is64BitProcess: " + String.Format("{0}", System.Environment.Is64BitProcess));
            Logger.WriteAppLog("OSVersion: " + String.Format("{0}", System.Environment.OSVersion));
            Logger.WriteAppLog("ProcessorCount: " + String.Format("{0}", System.Environment.ProcessorCount));

            // 2^30 bytes, so 8589934592 bytes of memory are logged as 8 GB.
            long GBytes = 1073741824;

            var info = new Microsoft.VisualBasic.Devices.ComputerInfo();
            Logger.WriteAppLog("OSFullName: " + info.OSFullName);
            // The float's ToString follows the current culture, so the decimal separator can be
            // "." or "," depending on the machine.
            Logger.WriteAppLog("AvailablePhysicalMemory: " + ((float)info.AvailablePhysicalMemory / GBytes).ToString() + " GB");
            Logger.WriteAppLog("AvailableVirtualMemory: " + ((float)info.AvailableVirtualMemory / GBytes).ToString() + " GB");
            Logger.WriteAppLog("InstalledUICulture: " + info.InstalledUICulture?.ToString());
            Logger.WriteAppLog("OSPlatform: " + info.OSPlatform);
            Logger.WriteAppLog("OSVersion: " + info.OSVersion);
            Logger.WriteAppLog("TotalPhysicalMemory: " + ((float)info.TotalPhysicalMemory / GBytes).ToString() + " GB");
            Logger.WriteAppLog("TotalVirtualMemory: " + ((float)info.TotalVirtualMemory / GBytes).ToString() + " GB");

            // The blank lines before and after mark off this block within the log.
            Logger.WriteAppLog("");
            Logger.WriteAppLog("");
        }
    }
}
