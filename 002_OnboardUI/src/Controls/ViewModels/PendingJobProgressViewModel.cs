/*
 * Formats an upload job's transfer progress for display as a file count, a byte count and a
 * percentage. Each value is computed on every read from the job's TransferDetail, and an empty
 * detail is used when the job has none.
 */
using MeldaRix.Sync.MigrationEngine.Extensions;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using MeldaRix.Sync.MigrationEngine;

namespace Onboard.UI.Controls.ViewModels
{
    internal class PendingJobProgressViewModel : BaseViewModel
    {
        public string MeldaRixLocationDisplay { get; set; }

        public TransferDetail TransferStatusModel { get; set; }

        /// <summary>
        /// Uploaded bytes over total bytes, or 0 when the total is 0, which avoids dividing by
        /// zero. Example: 250 of 1000 bytes gives 0.25, which CompletionPercentage turns into 25
        /// and P0 shows with no decimals.
        /// </summary>
        private double CompletionRatio
        {
            get
            {
                return TransferStatusModel.TotalFileSize > 0
                    ? ((double)TransferStatusModel.TotalFileSizeUploaded / (double)TransferStatusModel.TotalFileSize)
                    : 0;
            }
        }

        public double CompletionPercentage
        {
            get
            {
                return CompletionRatio * 100;
            }
        }

        public string ItemsTransferredDisplay
        {
            get
            {
                return string.Format(UI.Resources.AppResources.TransferredItems, TransferStatusModel.TotalFilesUploaded, TransferStatusModel.TotalFiles);
            }
        }

        public string PercentTransferredDisplay
        {
            get
            {
                return CompletionRatio.ToString("P0");
            }
        }

        public string TransferRateDisplay
        {
            get
            {
                return string.Format(UI.Resources.AppResources.In_Progress_Size_Transferred_Format, TransferStatusModel.TotalFileSizeUploaded.ToFileSizeString(), TransferStatusModel.TotalFileSize.ToFileSizeString());
            }
        }

        public PendingJobProgressViewModel(UploadJob uploadJob, MessagingService messagingService) : base(messagingService)
        {
            // Falls back to an empty detail when the job has none, so the getters need no null
            // checks.
            TransferStatusModel = uploadJob.TransferDetail;

            if (TransferStatusModel == null)
            {
                TransferStatusModel = TransferDetail.GetEmptyInstance();
            }

            MeldaRixLocationDisplay = uploadJob.DestinationPath;
        }
    }
}
