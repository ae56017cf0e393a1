/*
 * Hosts the manage-transfers screen as a parent view model that swaps child screens. While the
 * Governor's kill switch is raised, it shows an error banner. The constructor creates the single
 * JobsListViewModel up front, listens for main-view and upload-done messages, and subscribes to
 * the Governor's raise and resume events. On a switch to ManageJobsView it announces itself with
 * ChangeViewModelMessage and, on the first visit only, asks for the jobs list. The error text
 * depends on both the kill-switch state and the current child, so it is recomputed when either
 * changes.
 */
using Onboard.UI.Controls.ViewModels;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Unity;

namespace Onboard.UI.ViewModels
{
    public class ManageJobsViewModel : ParentBaseViewModel
    {
        public ICommand CloseCurrentViewCommand { get; private set; }
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }
        private string _errorMessage = string.Empty;

        public ManageJobsViewModel(MessagingService messagingService) : base(messagingService)
        {
            // A container-controlled lifetime makes every resolve return one instance. Resolving
            // it now runs its constructor, which registers its ShowJobsListViewMessage handler and
            // hooks the scheduler events before this parent asks for the list.
            UnityContainerProvider.Current.UnityContainer.RegisterType<JobsListViewModel>(new Unity.Lifetime.ContainerControlledLifetimeManager());
            UnityContainerProvider.Current.UnityContainer.Resolve<JobsListViewModel>();
            Messenger.Default.Register<UpdateMainViewMessage>(this, ReceiveUpdateMainViewMessage);
            Messenger.Default.Register<UploadDoneMessage>(this, HandleUploadDoneMessage);
            CloseCurrentViewCommand = new DelegateCommand(CloseCurrentViewCommandHandler);
            Governor.RaiseKillSwitchEvent += HandleKillSwitchEvent;
            Governor.RaiseResumeKillSwitchEvent += HandleResumeKillSwitchEvent;
        }

        /// <summary>
        /// ChildViewModel changes raise their notification through this override, so the banner is
        /// re-evaluated for the new child. Example: if the switch is raised and the child becomes
        /// an UploadViewModel, the text changes to the paused-due-to-traffic message.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName.Equals(nameof(ChildViewModel)))
            {
                SetKillSwitchErrorIfAny(Governor.KillSwitchRaised);
            }
        }

        /// <summary>
        /// Governor events are passed to the UI dispatcher with Invoke, which blocks the raising
        /// thread until ErrorMessage has been set.
        /// </summary>
        private void HandleResumeKillSwitchEvent(object sender, KillSwitchEventArgs e) => System.Windows.Application.Current.Dispatcher.Invoke(() => SetKillSwitchErrorIfAny(false));
        private void HandleKillSwitchEvent(object sender, KillSwitchEventArgs e) => System.Windows.Application.Current.Dispatcher.Invoke(() => SetKillSwitchErrorIfAny(true));

        /// <summary>
        /// An empty string means no banner. When the switch is raised, the upload screen gets its
        /// own paused message and every other child gets the browse message.
        /// </summary>
        private void SetKillSwitchErrorIfAny(bool killSwitch)
        {
            if (!killSwitch)
            {
                ErrorMessage = string.Empty;
            }
            else
            {
                if (ChildViewModel is UploadViewModel)
                {
                    ErrorMessage = AppResources.MigrationHasBeenPausedDueToTraffic;
                }
                else
                {
                    ErrorMessage = AppResources.KillSwitchBrowseMessage;
                }
            }
        }

        private void ReceiveUpdateMainViewMessage(UpdateMainViewMessage action)
        {
            if (action.MainView != MainView.ManageJobsView)
                return;
            Logger.WriteAppLog("Showing manage jobs view").Forget();
            SendChangeViewModelMessage();
            // Only the first visit builds the jobs list. Later visits keep whichever child was
            // last shown.
            if (ChildViewModel == null)
            {
                ShowJobsListView();
            }
            SetKillSwitchErrorIfAny(Governor.KillSwitchRaised);
        }

        private void HandleUploadDoneMessage(UploadDoneMessage message)
        {
            // Ignored unless the upload progress screen is the current child, so a finished upload
            // does not pull the user away from another screen.
            if (!(ChildViewModel is UploadViewModel))
            {
                return;
            }
            _messagingService.SendMessage(new ShowTransferDetailsMessage()
            {
                ParentViewModel = this,
                UploadJob = message.UploadJob,
                GoBackText = AppResources.ButtonText_Back,
                GoBackCommand = new DelegateCommand((object param) => ShowJobsListView())
            });
        }

        private void SendChangeViewModelMessage()
        {
            _messagingService.SendMessage(new ChangeViewModelMessage(this));
        }

        private void ShowJobsListView()
        {
            _messagingService.SendMessage(new ShowJobsListViewMessage()
            {
                ParentViewModel = this
            });
        }

        private void CloseCurrentViewCommandHandler(object param)
        {
            // Close always returns to the jobs list, whatever child is current.
            ShowJobsListView();
        }
    }
}
