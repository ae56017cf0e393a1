/*
 * Presents the live state of a running transfer for binding. It wraps a TransferDetail and turns
 * its counters into formatted text, a completion percentage, and success and failure counts.
 * Whenever the TransferDetail raises PropertyChanged, this view model raises change notifications
 * for every derived display property, so the view refreshes them together. IsInProgress is driven
 * separately by TransferProcessMessage broadcasts received through the default Messenger. Three
 * commands open the completed-items log, open the failed-items log, or show a dialog listing the
 * selected source folders; the two log commands build their file paths from the transfer's log key
 * and the first source folder's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Analytics;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Onboard.UI.Messages;
using Onboard.UI.Views;
using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.Source;
using Onboard.UI.Resources;
using MeldaRix.Sync.MigrationEngine.Extensions;


namespace Onboard.UI.Controls.ViewModels
{
    public class InProgressPanelViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Set from the constructor and read with Count() and First() by several getters.
        /// MultipleSourceFolderSelected and SourcePath treat null as an empty list.
        /// </summary>
        public IEnumerable<ISourceFolder> SourceFoldersList { get; set; }

        public string MeldaRixLocationDisplay { get; set; }

        /// <summary>
        /// True when the destination path given to the constructor is not null, empty or
        /// whitespace; it is set only in the constructor.
        /// </summary>
        public bool DestinationLocationValid { get; private set; }


        /// <summary>
        /// Must be non-null when the constructor runs, because the constructor reads its
        /// LogFileNameKey and subscribes to its PropertyChanged.
        /// </summary>
        public TransferDetail TransferStatusModel { get; set; }

        private bool _isInProgress;
        public bool IsInProgress
        {
            get
            {
                return _isInProgress;
            }
            set
            {
                _isInProgress = value;
                OnPropertyChanged(nameof(IsInProgress));
            }
        }

        public string ItemsTransferredDisplay
        {
            get
            {
                // The resource format gets the uploaded count first and the total count second,
                // for example 12 and 40.
                return string.Format(Onboard.UI.Resources.AppResources.In_Progress_Items_Transferring_Format
                    , TransferStatusModel.TotalFilesUploaded, TransferStatusModel.TotalFiles);
            }
        }

        public long SuccessfulFileUploads
        {
            get
            {
                return TransferStatusModel.TotalFilesUploaded;
            }
        }

        public long FailedFileUploads
        {
            get
            {
                return TransferStatusModel.TotalFileUploadsFailed;
            }
        }

        private double CompletionRatio
        {
            get
            {
                // Gives bytes uploaded over total bytes. A zero or negative total returns 0
                // instead of dividing. For example, 250 of 1000 bytes gives 0.25.
                if (TransferStatusModel.TotalFileSize > 0)
                {
                    return (double)TransferStatusModel.TotalFileSizeUploaded / (double)TransferStatusModel.TotalFileSize;
                }
                return 0.0;
            }
        }

        public double CompletionPercentage
        {
            get
            {
                // Scales the fraction to a 0 to 100 range, so 0.25 becomes 25.0.
                return CompletionRatio * 100;
            }
        }

        public string PercentTransferredDisplay
        {
            get
            {
                // The P0 format multiplies by 100 and rounds to no decimals using the current
                // culture's percent pattern, so 0.256 shows as 26% in an English culture.
                return CompletionRatio.ToString("P0");
            }
        }

        public string TimeRemainingDisplay
        {
            get
            {
                return string.Format(Onboard.UI.Resources.AppResources.In_Progress_Time_Remaining_Format, TransferStatusModel.TimeRemaining);
            }
        }

        public string TransferRateDisplay
        {
            get
            {
                // Both byte counts go through ToFileSizeString before formatting, with the
                // uploaded size first and the total size second.
                return string.Format(Onboard.UI.Resources.AppResources.In_Progress_Size_Transferred_Format
                    , TransferStatusModel.TotalFileSizeUploaded.ToFileSizeString(),
                    TransferStatusModel.TotalFileSize.ToFileSizeString());
            }
        }

        public bool MultipleSourceFolderSelected
        {
            get
            {
                // Count() enumerates the sequence on every read. The result is true only for two
                // or more folders.
                return SourceFoldersList != null && SourceFoldersList.Count() > 1;
            }
        }

        public string SourcePath
        {
            get
            {
                // Shows the first folder's DisplayName. A null or empty list gives an empty
                // string.
                if (SourceFoldersList != null && SourceFoldersList.Count() > 0)
                {
                    return SourceFoldersList.First().DisplayName;
                }
                return string.Empty;
            }
        }

        public string ViewSourceFoldersLinkText
        {
            get
            {
                return string.Format(Onboard.UI.Resources.AppResources.View_Source_Folders, SourceFoldersList.Count());
            }
        }

        public ICommand OpenCompletedListCommand { get; private set; }

        public ICommand OpenFailedListCommand { get; private set; }

        public ICommand ViewSourceFoldersCommand { get; private set; }

        /// <summary>
        /// Copied from the TransferDetail at construction. When it is null or empty, both open-log
        /// commands return without doing anything.
        /// </summary>
        private string _transferLoggerKey;
        #endregion

        #region C'tor
        public InProgressPanelViewModel(IEnumerable<ISourceFolder> sourceFolderList, string destinationPath, TransferDetail transferDetail, MessagingService messagingService)
            : base(messagingService)
        {
            TransferStatusModel = transferDetail;
            SourceFoldersList = sourceFolderList;
            MeldaRixLocationDisplay = destinationPath;
            DestinationLocationValid = !string.IsNullOrWhiteSpace(MeldaRixLocationDisplay);

            _transferLoggerKey = transferDetail.LogFileNameKey;

            OpenCompletedListCommand = new DelegateCommand(OpenCompletedList);
            OpenFailedListCommand = new DelegateCommand(OpenFailedList);
            ViewSourceFoldersCommand = new DelegateCommand(ViewSourceFoldersCommandHandler);

            // Registering with the global Messenger keeps IsInProgress in step with broadcasts,
            // independently of TransferDetail changes.
            Messenger.Default.Register<TransferProcessMessage>(this, ReceiveTransferProcessMessage);
            TransferStatusModel.PropertyChanged += TransferStatus_PropertyChanged;
        }
        #endregion

        #region Private Methods
        private void ReceiveTransferProcessMessage(TransferProcessMessage action)
        {
            // Cancelled and any other status fall to the default branch and leave IsInProgress
            // unchanged.
            switch (action.TransferProcessStatus)
            {
                case TransferProcessStatus.Started:
                    IsInProgress = true;
                    break;
                case TransferProcessStatus.Paused:
                    IsInProgress = false;
                    break;
                case TransferProcessStatus.Resumed:
                    IsInProgress = true;
                    break;
                default:
                    break;
            }
        }

        private void TransferStatus_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The changed property's name is ignored, and all seven derived properties are raised
            // on any change, because each one reads one or more TransferDetail fields.
            OnPropertyChanged(nameof(TimeRemainingDisplay));
            OnPropertyChanged(nameof(ItemsTransferredDisplay));
            OnPropertyChanged(nameof(TransferRateDisplay));
            OnPropertyChanged(nameof(PercentTransferredDisplay));
            OnPropertyChanged(nameof(CompletionPercentage));
            OnPropertyChanged(nameof(SuccessfulFileUploads));
            OnPropertyChanged(nameof(FailedFileUploads));
        }

        private void OpenCompletedList(object param)
        {
            if (string.IsNullOrEmpty(_transferLoggerKey))
            {
                return;
            }
            // The path is built from the key and the first source folder's Name, not its
            // DisplayName. With several folders, only the first is used.
            var filePath = Logger.GetTransferedListLogFilePath(this._transferLoggerKey, SourceFoldersList.First().Name);
            OpenFile(filePath);
            // This analytics event is sent whenever a key exists, whether or not the log file was
            // found and opened.
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Transferring.ViewSuccessful);
        }

        private void ViewSourceFoldersCommandHandler(object param)
        {
            SourceFoldersView sourceFoldersView = new SourceFoldersView(this.SourceFoldersList);
            sourceFoldersView.ShowRemoveButton = false;
            // ShowDialog blocks until the user closes the folder list.
            sourceFoldersView.ShowDialog();
        }

        private void OpenFailedList(object param)
        {
            if (string.IsNullOrEmpty(_transferLoggerKey))
            {
                return;
            }
            var filePath = Logger.GetFailureLogFilePath(_transferLoggerKey, SourceFoldersList.First().Name);
            OpenFile(filePath);
            AnalyticsService.SendTrackEvent(AnalyticsService.Events.Transferring.ViewErrors);
        }

        private void OpenFile(string filePath)
        {
            // A missing file is ignored without any message. An existing one is passed to
            // Process.Start, which opens it with the program associated with its extension.
            if (!File.Exists(filePath))
            {
                return;
            }
            
            System.Diagnostics.Process.Start(filePath);
        }
        #endregion
    }
}
