/*
 * Asks the user whether an older upload job should go on under the changed permission handling. On
 * Continue, it resets the AD wrapper's connection and shows the connect dialog. If the wrapper
 * then reports a connection, the job takes the AD credentials held by the transfer job view model
 * and is marked Pending. If the user declines, the job is marked Cancelled. Each state change is
 * saved through the job scheduler.
 */
using Onboard.UI.Scheduler;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;
using Onboard.UI.ViewModels;
using Onboard.UI.Views;
using MeldaRix.Sync.MigrationEngine;
using Unity;

namespace Onboard.UI.Helpers
{
    public static class ADCredentialsSetupHelper
    {
        public static void SetUpADCredentialsForOlderJobs(UploadJob uploadJob)
        {
            if (ShowADWarningDialog().Value)
            {
                // The wrapper comes from the container, and the check after the dialog reads
                // IsConnectedToAD on this same resolved instance.
                ActiveDirectoryWrapper adWrapper = UnityContainerProvider.Current.UnityContainer.Resolve<ActiveDirectoryWrapper>();
                adWrapper.ResetADConnection();

                var adDialog = new ADConnectDialog();
                adDialog.ShowDialog();

                // When no connection is made, only the error box is shown: the job's state and
                // credentials are left as they were and nothing is saved.
                if (!adWrapper.IsConnectedToAD)
                {
                    Logger.WriteAppLog("[ShowAdvancedOptions] Could not connect to AD");
                    var errorDbox = new DialogBox(
                        DialogType.Error, 
                        Resources.AppResources.ErrorText, 
                        Resources.AppResources.NeedADConnection, 
                        "OK", 
                        false, null, 
                        true);

                    errorDbox.ShowDialog();

                    return;
                }

                ChangeJobDetailsAndStatus(uploadJob, UploadJobState.Pending);
            }
            else
            {
                ChangeJobDetailsAndStatus(uploadJob, UploadJobState.Cancelled);
            }
        }

        private static bool? ShowADWarningDialog()
        {
            var messageDbox = new DialogBox(
                DialogType.Warning,
                Resources.AppResources.WarningText,
                Resources.AppResources.ChangeToPermissionFileWarning, 
                Resources.AppResources.ContinueText, 
                true, 
                Resources.AppResources.CancelJob, 
                true);

            return messageDbox.ShowDialog();
        }

        /// <summary>
        /// Credentials are copied only for Pending, so a Cancelled job keeps whatever AdCredentials
        /// it already had. Save runs after the state is set, so the credentials and the new state
        /// are stored together.
        /// </summary>
        private static void ChangeJobDetailsAndStatus(UploadJob uploadJob, UploadJobState uploadJobState)
        {
            TransferJobConfigViewModel jobViewModel = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();

            if (uploadJobState == UploadJobState.Pending)
            {
                uploadJob.AdCredentials = jobViewModel.AdCredentials;
            }

            uploadJob.UploadJobState = uploadJobState;
            JobScheduler.Current.Save();
        }
    }
}
