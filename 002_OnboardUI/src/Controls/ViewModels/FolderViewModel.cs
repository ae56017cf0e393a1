/*
 * Wraps one MeldaRix folder for display. It fetches the folder item from the API by URL, maps the
 * well-known root names to localized display names with an explanatory message, and can fetch the
 * folder again with its children expanded. Load failures are caught, reported as a
 * LoadFolderResult, optionally shown in an error dialog and logged. Folder acts as a cache:
 * LoadFolderInfoAsync fetches only while it is null, and RefreshAsync clears it to force a full
 * reload.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Resources;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Onboard.UI.Views;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Onboard.UI.Controls.ViewModels
{
    public class FolderViewModel : BaseViewModel
    {
        private string _displayName;
        private Folder _folder;

        public string DisplayName
        {
            get
            {
                return _displayName;
            }

            set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public Folder Folder
        {
            get
            {
                return _folder;
            }

            set
            {
                _folder = value;
                OnPropertyChanged("Folder");
            }
        }

        public string FolderMessage { get; set; }

        public Uri FolderUrl { get; set; }

        public FolderViewModel(MessagingService messagingService)
            : base(messagingService)
        {

        }

        public FolderViewModel(MessagingService messagingService, Uri folderUri) : this(messagingService)
        {
            FolderUrl = folderUri;
        }

        /// <summary>
        /// ItemNotFound is chosen from the exception message text; OtherError covers every other
        /// failure.
        /// </summary>
        public enum LoadFolderResult
        {
            Success,
            ItemNotFound,
            OtherError
        }

        /// <summary>
        /// Fetches the item only when Folder is null, then always recomputes DisplayName and
        /// FolderMessage. With loadChildren it makes a second request that expands Children. If the
        /// item is not a Folder, the cast throws, and the exception is caught and reported as
        /// OtherError.
        /// </summary>
        public async Task<LoadFolderResult> LoadFolderInfoAsync(bool loadChildren = false, bool displayError = true)
        {
            try
            {
                if (Folder == null)
                {
                    Item folder = await UploadService.Uploader.ApiClient.Items.Get(FolderUrl)
                                                                             .ExecuteAsync();
                    Folder = (Folder)folder;
                }
                DisplayName = GetLocalizedDisplayName();

                SetFolderMessage();
                if (loadChildren)
                {
                    return await LoadFolderChildrenAsync(displayError);
                }
                else
                {
                    return LoadFolderResult.Success;
                }
            }
            catch (Exception ex)
            {
                if(displayError) {
                    ShowErrorInLoadingFolderNotification();
                }
                if(Folder != null) {
                    await Logger.WriteAppLog(String.Format("[LoadFolderInfoAsync] Exception in loading folder {0} {1} : {2}", Folder.Name, Folder.Id, ex));
                }
                else {
                    await Logger.WriteAppLog(String.Format("[LoadFolderInfoAsync] Exception in loading folder : {0}", ex));
                }
                // Not-found is recognized only by the text "Item not found" in the exception
                // message.
                if (ex.Message.Contains("Item not found"))
                {
                    return LoadFolderResult.ItemNotFound;
                }
                return LoadFolderResult.OtherError;
            }
        }

        private string GetLocalizedDisplayName()
        {
            // The comparisons are exact and case-sensitive. Both shared names map to one localized
            // name, so "Shared Folders" and "Shared With Me" look the same in the tree.
            if (Folder.Name.Equals("Personal Folders") || Folder.Name.Equals("My Files & Folders"))
            {
                return AppResources.FolderName_PersonalFolders;
            }
            else if (Folder.Name.Equals("Shared Folders") || Folder.Name.Equals("Shared With Me"))
            {
                return AppResources.Root_Folder_Name_Shared_Folders;
            }
            else
            {
                return Folder.Name;
            }
        }

        /// <summary>
        /// Replaces Folder with a fresh copy whose Children are expanded, which UpdateSubFolders
        /// reads. On failure Folder keeps its previous value.
        /// </summary>
        private async Task<LoadFolderResult> LoadFolderChildrenAsync(bool displayError = true)
        {
            try
            {
                var folder = await UploadService.Uploader.ApiClient.Items.Get(Folder.url)
                    .Expand("Children").ExecuteAsync();
                Folder = (Folder)folder;
            }
            catch (Exception ex)
            {
                if(displayError) {
                    ShowErrorInLoadingFolderNotification();
                }
                await Logger.WriteAppLog(String.Format("[LoadFolderChildrenAsync] Exception in loading children: {0}", ex));
                if (ex.Message.Contains("Item not found"))
                {
                    return LoadFolderResult.ItemNotFound;
                }
                return LoadFolderResult.OtherError;
            }
            return LoadFolderResult.Success;
        }

        // Invalidate the current data and reget the folder and its children, 
        // using the current OAuth credentials.
        public async Task<LoadFolderResult> RefreshAsync(bool displayError = true)
        {
            Folder = null;
            return await LoadFolderInfoAsync(true, displayError);
        }

        /// <summary>
        /// Must run after DisplayName is set, because both messages embed it.
        /// </summary>
        private void SetFolderMessage()
        {
            if (Folder.Name.Equals("Shared Folders") || Folder.Name.Equals("Shared With Me"))
            {
                FolderMessage = String.Format(AppResources.Folder_Message_Shared_Folders, DisplayName);
            }
            else if (Folder.Name.Equals("My Files & Folders") || Folder.Name.Equals("Personal Folders"))
            {
                FolderMessage = String.Format(AppResources.Folder_Message_My_Files_And_Folders, DisplayName);
            }
            else
            {
                FolderMessage = string.Empty;
            }
        }

        private void ShowErrorInLoadingFolderNotification()
        {
            // Runs on the UI thread through the dispatcher. Invoke is synchronous, so the loading
            // task waits until the modal dialog is closed.
            Application.Current.Dispatcher.Invoke((() =>
            {
                DialogBox dialog = new DialogBox(DialogType.Error, AppResources.FailedToLoadFolder, String.Format(AppResources.ErrorWhileLoadingFolder, DisplayName), "OK", false, null, true);
                dialog.ShowDialog();
            }));
        }
    }
}
