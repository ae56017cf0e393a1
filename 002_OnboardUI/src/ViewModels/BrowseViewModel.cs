/*
 * Runs the source-and-destination step of the transfer setup. It acts only on a
 * TransferConfigStateUpdateMessage with state PathSet: it may clear earlier choices, tells the
 * folder tree whether to show only shared folders, and puts Cancel, Back and Next into the shared
 * TransferJobConfigViewModel. The choices sit in three places: SourceFolders here, the destination
 * selection in UploadService.Uploader, and the job type, schedule and date filters in Config. Next
 * checks them and, when they are complete, copies the sources to the uploader and moves the flow
 * to Summary. Back goes to the transfer-type step without clearing anything.
 */
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.Controls.ViewModels;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.ThirdPartySources.DiskFileSystem;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;
using Onboard.UI.ThirdPartySources.DiskFileSystem.PermissionMigration;
using Onboard.UI.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Unity;

namespace Onboard.UI.ViewModels
{
    /// <summary>
    /// Second step of the new-transfer flow: the source folders, the destination folder and the options of the chosen
    /// migration type, held in TransferJobConfigViewModel.
    /// </summary>
    public class BrowseViewModel : ChildBaseViewModel
    {
        /// <summary>
        /// Written only through IsScheduled, whose setter also keeps Config.JobType in step.
        /// </summary>
        private bool _isScheduled;

        public BrowseViewModel(MessagingService messagingService) : base(messagingService)
        {
            SourceFolders = new ObservableCollection<ISourceFolder>();
            FolderTree = UnityContainerProvider.Current.UnityContainer.Resolve<FolderTreeViewModel>();
            AddSourceFolderCommand = new DelegateCommand(AddSourceFolder);
            ViewSourceFoldersCommand = new DelegateCommand(ViewSourceFolders);
            // Refresh and create-folder both go through SendFolderAction and differ only in the
            // action and the analytics event.
            RefreshFolderCommand = new DelegateCommand(param => SendFolderAction(FolderAction.Refresh, AnalyticsService.Events.TransferSettings.Refresh));
            CreateFolderCommand = new DelegateCommand(param => SendFolderAction(FolderAction.CreateNew, AnalyticsService.Events.TransferSettings.CreateFolder));
            CreateScheduleCommand = new DelegateCommand(CreateSchedule);
            AdvancedOptionsCommand = new DelegateCommand(ShowAdvancedOptions);
            // The dialog is modal. Whether it connected is not checked here; it is checked only
            // when Next is pressed.
            ConnectToADCommand = new DelegateCommand(param => new ADConnectDialog().ShowDialog());
            // Receives every state change of the flow; HandleTransferConfigStateUpdate ignores all
            // states except PathSet, including the ones this class sends itself.
            Messenger.Default.Register<TransferConfigStateUpdateMessage>(this, HandleTransferConfigStateUpdate);
        }

        /// <summary>
        /// Resolved on every read rather than stored, so each use gets whatever instance the
        /// container hands out at that moment.
        /// </summary>
        public TransferJobConfigViewModel Config => UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();

        public ObservableCollection<ISourceFolder> SourceFolders { get; }

        /// <summary>
        /// The cloud folders; the selected one is the destination.
        /// </summary>
        public FolderTreeViewModel FolderTree { get; }

        /// <summary>
        /// Returns the scheduler's own collection and not a copy.
        /// </summary>
        public ObservableCollection<ScheduleInfo> Schedules => JobScheduler.Current.SchedulersInfoObservableCollection;

        /// <summary>
        /// Every migration type except DataOnly carries permissions, and that is what makes Next
        /// require an Active Directory connection.
        /// </summary>
        public bool IsPermissionMigration => Config.MigrationType != MigrationType.DataOnly;

        public bool IsPersonalFolderMigration => Config.MigrationType == MigrationType.WithOwnershipToPersonalFolders;

        /// <summary>
        /// Whether the transfer runs in a schedule's time slots rather than at once.
        /// </summary>
        public bool IsScheduled
        {
            get { return _isScheduled; }
            set
            {
                _isScheduled = value;
                // Scheduled when true, DirectStart when false.
                Config.JobType = value ? UploadJobType.Scheduled : UploadJobType.DirectStart;
                OnPropertyChanged(nameof(IsScheduled));
            }
        }

        public ICommand AddSourceFolderCommand { get; }
        public ICommand ViewSourceFoldersCommand { get; }
        public ICommand RefreshFolderCommand { get; }
        public ICommand CreateFolderCommand { get; }
        public ICommand CreateScheduleCommand { get; }
        public ICommand AdvancedOptionsCommand { get; }
        public ICommand ConnectToADCommand { get; }

        private void HandleTransferConfigStateUpdate(TransferConfigStateUpdateMessage message)
        {
            if (message.TransferConfigState != TransferConfigState.PathSet)
            {
                return;
            }
            // The logging task is not awaited.
            Logger.WriteAppLog("Showing browse view").Forget();
            // When ClearOldData is false, the earlier sources, schedule and destination stay, so
            // this step shows them again.
            if (message.ClearOldData)
            {
                Config.ResetTransferDetailInstance();
                SourceFolders.Clear();
                // Going through the property also sets Config.JobType back to DirectStart.
                IsScheduled = false;
                Config.SelectedSchedule = null;
                if (UploadService.Uploader.SelectedFolderViewModel != null)
                {
                    // The tree is kept when the transfer type is the same, so its node is cleared as well.
                    UploadService.Uploader.SelectedFolderViewModel.IsSelected = false;
                    UploadService.Uploader.SelectedFolderViewModel = null;
                }
            }
            // Data with permissions into shared folders can only go below the shared folders.
            _messagingService.SendMessage(new ShowOnlySharedFolderInBrowseView { OnlySharedFolder = Config.MigrationType == MigrationType.WithOwnershipToSharedFolders });
            // Raised here because MigrationType, and so these derived values, may have changed
            // since the view last read them.
            OnPropertyChanged(nameof(IsPermissionMigration));
            OnPropertyChanged(nameof(IsPersonalFolderMigration));
            OnPropertyChanged(nameof(Config));
            Config.Description = AppResources.ChooseSourceAndDestination;
            Config.SubDescription = string.Empty;
            // The shared footer buttons are replaced each time this step is shown; Back and Next
            // get new commands bound to this instance.
            Config.UpdateChildViewModel(this, new List<ButtonInfo>
            {
                new ButtonInfo { Text = AppResources.ButtonText_Cancel, Command = GoHomeCommand, ButtonStyle = ButtonStyle.Secondary },
                new ButtonInfo { Text = AppResources.ButtonText_Back, Command = new DelegateCommand(GoBack), ButtonStyle = ButtonStyle.Secondary },
                new ButtonInfo { Text = AppResources.ButtonText_Next, Command = new DelegateCommand(ShowSummary), ButtonStyle = ButtonStyle.Primary }
            });
        }

        private void AddSourceFolder(object param)
        {
            // Reuses the uploader's file source when it is a DiskFileSource; otherwise the
            // uploader gets a new one with its own PermissionManager.
            var fileSource = UploadService.Uploader.SelectedFileSource as DiskFileSource ?? new DiskFileSource { PermissionManager = new PermissionManager() };
            UploadService.Uploader.SelectedFileSource = fileSource;
            IEnumerable<ISourceFolder> picked = fileSource.ShowFolderSelector();
            // A null result from the selector adds nothing. Folders are matched by FullName, so a
            // folder picked twice is added once.
            foreach (ISourceFolder folder in picked ?? Enumerable.Empty<ISourceFolder>())
            {
                if (!SourceFolders.Any(f => f.FullName == folder.FullName))
                {
                    SourceFolders.Add(folder);
                }
            }
        }

        /// <summary>
        /// The list dialog works on a copy; the folders it keeps become the sources.
        /// </summary>
        private void ViewSourceFolders(object param)
        {
            var view = new SourceFoldersView(SourceFolders) { ShowRemoveButton = true };
            view.ShowDialog();
            // Cleared and refilled in place, because SourceFolders is get-only and the view stays
            // bound to this same collection.
            SourceFolders.Clear();
            foreach (ISourceFolder folder in view.FoldersList)
            {
                SourceFolders.Add(folder);
            }
        }

        /// <summary>
        /// The selected folder, or the tree's root when none is selected, acts on the message.
        /// </summary>
        private void SendFolderAction(FolderAction folderAction, MeldaRix.Pendo.Client.Models.TrackEvent trackEvent)
        {
            AnalyticsService.SendTrackEvent(trackEvent);
            // DestinationId is read only when a folder node is selected; otherwise FolderId is
            // sent as null.
            _messagingService.SendMessage(new FolderActionMessage
            {
                FolderAction = folderAction,
                FolderId = UploadService.Uploader.SelectedFolderViewModel == null ? null : UploadService.Uploader.DestinationId,
                DisplayError = true
            });
        }

        private void CreateSchedule(object param)
        {
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferSettings.CreateSchedule);
            // The dialog gets null, and its result is not read here.
            new CreateScheduleView(null).ShowDialog();
        }

        private void ShowAdvancedOptions(object param)
        {
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.TransferSettings.Advanced);
            // The dialog starts from Config's current values. All five values are copied back only
            // when the dialog reports UseData; otherwise Config stays as it was.
            var dialog = new AdvancedConfigDialog(Config.IgnoreFilesModifiedOnSF, Config.UseUpperModifiedDate, Config.UpperModifiedDate, Config.UseLowerModifiedDate, Config.LowerModifiedDate);
            dialog.ShowDialog();
            if (!dialog.UseData)
            {
                return;
            }
            Config.IgnoreFilesModifiedOnSF = dialog.IgnoreFilesModifiedOnSF;
            Config.UseUpperModifiedDate = dialog.UseUpperModifiedDate;
            Config.UseLowerModifiedDate = dialog.UseLowerModifiedDate;
            Config.UpperModifiedDate = dialog.UpperModifiedDate;
            Config.LowerModifiedDate = dialog.LowerModifiedDate;
        }

        private void GoBack(object param)
        {
            // ClearOldData false leaves this step's choices in place for when the user comes
            // forward again.
            _messagingService.SendMessage(new TransferConfigStateUpdateMessage { TransferConfigState = TransferConfigState.ChooseTransferType, ClearOldData = false });
        }

        /// <summary>
        /// Moves on once there are sources, a destination, a schedule for a scheduled transfer, and for permissions a
        /// connection to Active Directory.
        /// </summary>
        private void ShowSummary(object param)
        {
            // The checks run in order and stop at the first failure, so only one error is shown;
            // for example, with no sources and no destination only the source error appears.
            string error = null;
            if (SourceFolders.Count == 0)
            {
                error = AppResources.ChooseSourceFolderError;
            }
            else if (string.IsNullOrEmpty(UploadService.Uploader.DestinationId))
            {
                error = AppResources.ChooseDestinationFolderError;
            }
            else if (IsScheduled && Config.SelectedSchedule == null)
            {
                error = AppResources.NoScheduleSelected;
            }
            else if (IsPermissionMigration && !UnityContainerProvider.Current.UnityContainer.Resolve<ActiveDirectoryWrapper>().IsConnectedToAD)
            {
                // The connect dialog is offered once, then the wrapper is resolved again to read
                // its result; if it is still not connected, the step does not move on.
                new ADConnectDialog().ShowDialog();
                if (!UnityContainerProvider.Current.UnityContainer.Resolve<ActiveDirectoryWrapper>().IsConnectedToAD)
                {
                    error = AppResources.NeedADConnection;
                }
            }
            if (error != null)
            {
                new DialogBox(DialogType.Error, AppResources.ErrorText, error).ShowDialog();
                return;
            }
            // The uploader gets a copied list, so later edits to SourceFolders reach it only when
            // Next succeeds again.
            UploadService.Uploader.SourceFolderList = SourceFolders.ToList();
            _messagingService.SendMessage(new TransferConfigStateUpdateMessage { TransferConfigState = TransferConfigState.Summary, ClearOldData = false });
        }
    }
}
