/*
 * Backs the home screen after sign-in, exposing commands for navigation, sign-out, legal pages,
 * support and issue reporting. It also shows the user's name, the app version and a count of
 * running upload jobs. The constructor creates the commands and registers with the default
 * Messenger for view and session messages. A LoginSucceeded message fills the name and version
 * text, requests this view model and starts tracking jobs from JobScheduler.Current. Navigation
 * commands send UpdateMainViewMessage values, while sign-out ends the session and restarts the
 * process.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.FeatureFlags.Interfaces;
using Onboard.UI.Helpers;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using static Onboard.UI.Services.UploadService;
using Onboard.UI.Views;
using Onboard.Utils;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Helpers;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Unity;

namespace Onboard.UI.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from the service locator only when LaunchDarklyContextUpdater is first read,
        /// which in this class happens during sign-out.
        /// </summary>
        private readonly Lazy<ILaunchDarklyContextUpdater> _ldContextUpdaterLazy = new Lazy<ILaunchDarklyContextUpdater>(
            () => Ioc.ServiceLocator.GetInstance<ILaunchDarklyContextUpdater>()
        );

        #region Properties

        /// <summary>
        /// Occurs when the view logout button is clicked
        /// </summary>
        public ICommand LogoutMessageCommand { get; set; }

        /// <summary>
        /// Occurs when the view Privary Policy option selected
        /// </summary>
        public ICommand OpenPrivaryPolicyCommand { get; set; }

        /// <summary>
        /// Occurs when the view User Agreement option selected
        /// </summary>
        public ICommand OpenUserAgreementCommand { get; set; }

        /// <summary>
        /// Occurs when the user clicks the Report an issue option
        /// </summary>
        public ICommand ReportIssueCommand { get; set; }
       
        /// <summary>
        /// Occurs when the user clicks the Get support option
        /// </summary>
        public ICommand OpenSupportCommand { get; set; }

        /// <summary>
        /// Occurs when the user clicks the New transfer option
        /// </summary>
        public ICommand NewTransferCommand { get; set; }

        /// <summary>
        /// Occurs when the user clicks the Transfer queue option
        /// </summary>
        public ICommand TransferQueueCommand { get; set; }

        /// <summary>
        /// Occurs when the user clicks the Manage Schedulers option
        /// </summary>
        public ICommand ManageSchedulersCommand { get; set; }

         /// <summary>
         /// The user name of the validated user
         /// </summary>
        private string _userName = string.Empty;
        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
                // Notifies the binding so the header updates when login sets the name.
                OnPropertyChanged(nameof(UserName));
            }
        }

        /// <summary>
        /// The app version text .. i.e. Version 1.0.0.0
        /// </summary>
        private string _appVersionText = string.Empty;
        public string AppVersionText
        {
            get
            {
                return _appVersionText;
            }

            set
            {
                _appVersionText = value;
                OnPropertyChanged(nameof(AppVersionText));
            }
        }

        /// <summary>
        /// Determines whether the view should display the count
        /// of jobs running ...
        /// </summary>
        private bool _isInProgressCountVisible;
        public bool IsInProgressCountVisible
        {
            get
            {
                return _isInProgressCountVisible;
            }

            set
            {
                _isInProgressCountVisible = value;
                OnPropertyChanged(nameof(IsInProgressCountVisible));
            }
        }

        /// <summary>
        /// The number of running jobs that is displayed against the Running jobs count display
        /// </summary>
        private int _inProgressJobsCount;
        public int InProgressJobsCount
        {
            get
            {
                return _inProgressJobsCount;
            }

            set
            {
                _inProgressJobsCount = value;
                OnPropertyChanged(nameof(InProgressJobsCount));
                // Visibility follows the count: 0 hides the indicator and any other value shows
                // it.
                IsInProgressCountVisible = _inProgressJobsCount != 0;
            }
        }
        private ILaunchDarklyContextUpdater LaunchDarklyContextUpdater => _ldContextUpdaterLazy.Value;

        #endregion

        #region ctor
        /// <summary>
        /// Every command is bound to a private handler here, so none of the command properties is
        /// null once construction finishes.
        /// </summary>
        public HomeViewModel(MessagingService messagingService) : base(messagingService)
        {
            LogoutMessageCommand = new DelegateCommand(LogoutCommandHandler);
            OpenPrivaryPolicyCommand = new DelegateCommand(OpenPrivaryPolicyCommandHandler);
            OpenUserAgreementCommand = new DelegateCommand(OpenUserAgreementCommandHandler);
            OpenSupportCommand = new DelegateCommand(OpenSupportCommandHandler);
            NewTransferCommand = new DelegateCommand(NewTransferCommandHandler);
            TransferQueueCommand = new DelegateCommand(TransferQueueCommandHandler);
            ManageSchedulersCommand = new DelegateCommand(ManageSchedulersCommandHandler);
            ReportIssueCommand = new DelegateCommand(ReportIssueCommandHandler);        
            // These registrations use Messenger.Default with this instance as recipient, and each
            // handler checks the message content itself.
            Messenger.Default.Register<UpdateMainViewMessage>(this, ReceiveUpdateMainViewMessage);
            Messenger.Default.Register<SessionMessage>(this, ReceiveSessionMessage);
        }


        /// <summary>
        /// Sets the current running count, then subscribes to both list changes and per-job status
        /// changes. A job changing state inside the collection does not raise CollectionChanged, so
        /// both events are needed. This runs on each LoginSucceeded message.
        /// </summary>
        private void InitJobsData()
        {
            var jobsCollection = JobScheduler.Current.UploadJobsObservableCollection;

            // Computed before subscribing so the badge is correct even if no event arrives.
            UpdateInProgressJobsCount();

            jobsCollection.CollectionChanged += UploadJobsObservableCollection_CollectionChanged;
            JobScheduler.Current.UploadJobStatusChanged += UploadStatusChanged;
        }

        /// <summary>
        /// Status changes and collection changes both lead to the same full recount.
        /// </summary>
        private void UploadStatusChanged(UploadJob job)
        {
            UpdateInProgressJobsCount();
        }

        private void UploadJobsObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateInProgressJobsCount();
        }

        private void UpdateInProgressJobsCount()
        {
            var jobsCollection = JobScheduler.Current.UploadJobsObservableCollection;

            // Recounts the whole collection on every event rather than adjusting a running total.
            // For example, three jobs with one Running and two in other states give 1.
            InProgressJobsCount = jobsCollection.Where(uploadJob => uploadJob.UploadJobState == UploadJobState.Running).Count();
        }


        #endregion
        #region Reset

        private void SendChangeViewModelMessage()
        {
            // Passes this view model and null to ChangeViewModelMessage; both the home-view
            // request and a successful login reach this method.
            _messagingService.SendMessage<ChangeViewModelMessage>(new ChangeViewModelMessage(this, null));
        }

        private void Reset()
        {
        }

        #endregion

        #region ReceiveMessages
         
        private void ReceiveUpdateMainViewMessage(UpdateMainViewMessage action)
        {
            // Other MainView values are ignored here.
            if (action.MainView == MainView.HomeView)
            {
                Logger.WriteAppLog("Showing home view");

                SendChangeViewModelMessage();
            }

        }

        private void ReceiveSessionMessage(SessionMessage message)
        {
            if (message.SessionMessageType == SessionMessageType.LoginSucceeded)
            {
                // Uploader.User must be populated by the time login succeeds.
                UserName = Uploader.User.FullName;
                // Builds the window title followed by the app version string formatted through
                // AppResources.Version.
                AppVersionText = AppResources.Main_Window_Title + " " + string.Format(AppResources.Version, VersionHelper.GetAppVersionString());
                SendChangeViewModelMessage();
                // Job tracking starts only after login, once this view model has been requested.
                InitJobsData();
            }
            else if (message.SessionMessageType == SessionMessageType.LogoutSucceeded)
            {
                Reset();
            }
        }
        #endregion


        #region CommandHandlers

        private void LogoutCommandHandler(object obj)
        {
            Logger.WriteAppLog("[LogoutCommandHandler] >>>");
            UploadViewModel uploadViewModel = UnityContainerProvider.Current.UnityContainer.Resolve<UploadViewModel>();
            // A running transfer blocks sign-out: the user sees a warning and nothing else
            // changes.
            if (uploadViewModel.IsTransferInProgress)
            {                
                DialogBox dialogBox = new DialogBox(DialogType.Warning, AppResources.TransferInProgressWarningTitle,
                    AppResources.TransferInProgressWarning_Signout, "OK", false, null, true);
                dialogBox.ShowDialog();
                return;                
            }

            var dlgBox = new DialogBox(DialogType.Warning, AppResources.ConfirmSignOut, AppResources.SureSignOut, AppResources.YesText, true, AppResources.NoText, true);
            // This reads as (!result) == true, so only an explicit Yes continues. A dialog closed
            // with a null result counts as No through GetValueOrDefault.
            if(!dlgBox.ShowDialog().GetValueOrDefault() == true)
            {
                Logger.WriteAppLog("user chose not to sign out");
                return;
            }

            Logger.WriteAppLog("user signing out");
           
            // The steps from here run in order: record the logout event, broadcast
            // LogoutSucceeded, call Uploader.DumpCredentials, update the LaunchDarkly context,
            // then start a new analytics session with null arguments.
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Session.Logout);
            _messagingService.SendMessage(new SessionMessage(SessionMessageType.LogoutSucceeded));
            Uploader.DumpCredentials();
            LaunchDarklyContextUpdater.UpdateContext();
            AnalyticsService.NewSession(null, null, null);
            // Released before the new process is started below, so this instance no longer holds
            // the mutex when the next one starts.
            App.ReleaseSingleInstanceMutex();
            // Hidden first so the window disappears while the new instance launches and this one
            // closes.
            Application.Current.MainWindow.Hide();
            // Starts a new instance from this executable's path to show the login screen, then
            // closes the log and shuts down this one.
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            Logger.CloseAppLog();
            Application.Current.MainWindow.Close();
            Application.Current.Shutdown();
        }
        private void OpenPrivaryPolicyCommandHandler(object param)
        {
            Logger.WriteAppLog("[OpenPrivaryPolicyCommandHandler] >>>");
            // Opens the link taken from AppResources and then records the matching home-screen
            // analytics event; the other link handlers follow the same order.
            Process.Start(AppResources.PrivacyUrl);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.HomeScreen.PrivacyPolicy);
        }
        private void OpenUserAgreementCommandHandler(object param)
        {
            Logger.WriteAppLog("[OpenUserAgreementCommandHandler] >>>");
            Process.Start(AppResources.TermsAndConditionsUrl);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.HomeScreen.UserAgreement);
        }

        private void ReportIssueCommandHandler(object param)
        {
            Logger.WriteAppLog("[ReportIssueCommandHandler] >>>");
            // Issue reporting is handed to ReportIssueHelper, and the analytics event is recorded
            // once that call returns.
            ReportIssueHelper.ReportIssue();
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.HomeScreen.ReportIssue);
        }
        private void OpenSupportCommandHandler(object param)
        {
            Logger.WriteAppLog("[ReportIssueCommandHandler] >>>");
            Process.Start(AppResources.MigrationToolSupportUrl);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.HomeScreen.GetSupport);
        }

        private void NewTransferCommandHandler(object param)
        {
            Logger.WriteAppLog("[NewTransferCommandHandler] >>>");
            // No analytics event is sent for this command, unlike the queue and scheduler
            // commands.
            _messagingService.SendMessage(new UpdateMainViewMessage() { MainView = MainView.NewTransferView });
        }
        
        private void TransferQueueCommandHandler(object param)
        {
            Logger.WriteAppLog("[TransferQueueCommandHandler] >>>");
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.ManageTransfer.ManageTransfer);
            // Records the analytics event before asking for the job management view.
            _messagingService.SendMessage(new UpdateMainViewMessage() { MainView = MainView.ManageJobsView });
        }

        private void ManageSchedulersCommandHandler(object param)
        {
            Logger.WriteAppLog("[ManageSchedulersCommandHandler] >>>");
            _messagingService.SendMessage(new UpdateMainViewMessage() { MainView = MainView.ManageSchedulerView });
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Schedules.Manage);
        }

        #endregion
    }
}
