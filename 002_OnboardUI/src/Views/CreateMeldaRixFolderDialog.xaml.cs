/*
 * Modal window that creates a named subfolder under a given parent folder through
 * UploadService.Uploader's API client. It first checks, ignoring case, that no sibling folder has
 * that name. The sibling names come from a list the caller supplies, or are fetched from the
 * parent's children. The caller reads the outcome from NewFolderUri and CreateFolderResult after
 * the window closes. While a request runs, IsBusy is true and the window refuses to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Onboard.UI.Resources;
using Onboard.UI.Services;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;

namespace Onboard.UI.Views
{
    public partial class CreateMeldaRixFolderDialog: INotifyPropertyChanged
    {
        /// <summary>
        /// Non-null only after a successful creation. It is reset to null when each attempt starts
        /// and when Cancel is pressed.
        /// </summary>
        public Uri NewFolderUri { get; private set; }
        public CreateFolderResult CreateFolderResult { get; private set; }
        private Uri _parentFolderUri;
        /// <summary>
        /// Supplies the token for both the children query and the folder creation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// When null, the parent's children are fetched from the server on every check instead.
        /// </summary>
        private List<string> _childFolderNamesList;
        private bool _isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public CreateMeldaRixFolderDialog(Uri parentFolderUri, List<string> childFolderNames = null)
        {
            InitializeComponent();
            _parentFolderUri = parentFolderUri;
            _cancellationTokenSource = new CancellationTokenSource();
            _childFolderNamesList = childFolderNames;
            IsBusy = false;
            DataContext = this;
            CreateFolderResult = CreateFolderResult.NotSet;
            Closing += CreateMeldaRixFolderDialog_Closing;
        }

        /// <summary>
        /// Blocks every close, including the Cancel button and the title bar, while a request is in
        /// flight. The click handler clears IsBusy before it calls Close.
        /// </summary>
        private void CreateMeldaRixFolderDialog_Closing(object sender, CancelEventArgs e)
        {
            if (_isBusy)
            {
                e.Cancel= true;
            }
        }

        private async void CreateFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var enteredFolderName = FolderNameTextBox.Text;
        
            if (string.IsNullOrWhiteSpace(enteredFolderName))
            {
                var dialog = new DialogBox(DialogType.Error, AppResources.ErrorText, AppResources.ProvideValidFolderName);
                dialog.ShowDialog();
                FolderNameTextBox.Focus();
                return;
            }

            NewFolderUri = null;
            IsBusy = true;
            var errorMessage = "";
            try
            {
                // When the name already exists, the duplicate dialog is shown here and
                // NewFolderUri stays null. No result or error is set, so the window stays open for
                // another name.
                await HandleNewFolderRequest(enteredFolderName);

                if (NewFolderUri != null)
                {
                    CreateFolderResult = CreateFolderResult.Success;
                }
            }
            catch (ODataException exception)
            {
                // The failure kind is chosen by matching text in the exception message. Any other
                // ODataException, and any non-OData exception below, counts as GenericError.
                if (exception.Message.Contains("Item not found"))
                {
                    CreateFolderResult = CreateFolderResult.ParentFolderNotFound;
                    errorMessage = AppResources.MeldaRixFolderNotFoundError;
                }
                else if (exception.Message.Contains("Authorization failed"))
                {
                    CreateFolderResult = CreateFolderResult.AuthorizationError;
                    errorMessage = AppResources.AuthorizationError;
                }
                else
                {
                    CreateFolderResult = CreateFolderResult.GenericError;
                }
            }
            catch
            {
                CreateFolderResult = CreateFolderResult.GenericError;
            }

            IsBusy = false;

            // The generic message is filled in only here, because the catch blocks leave
            // errorMessage empty for GenericError.
            if (CreateFolderResult == CreateFolderResult.GenericError)
            {
                errorMessage = AppResources.MeldaRixFolderCreateGenericError;
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                // The window is hidden so that only the error box is visible. It then closes after
                // the error box is dismissed.
                Hide();
                var dialog = new DialogBox(DialogType.Error, AppResources.ErrorText, errorMessage);
                dialog.ShowDialog();
                Close();
            }
            else if (CreateFolderResult == CreateFolderResult.Success)
            {
                Close();
            }
        }

        private async Task HandleNewFolderRequest(string newFolderName)
        {
            if (await FolderAlreadyExists(newFolderName))
            {
                var dialog = new DialogBox(DialogType.Error, AppResources.ErrorText, AppResources.FolderWithGivenNameExists);
                dialog.ShowDialog();
            }
            else
            {
                NewFolderUri = await CreateSubFolder(newFolderName);
            }
        }

        private async Task<bool> FolderAlreadyExists(string newFolderName)
        {
            var service = UploadService.Uploader;
            var childFolderNames =
                _childFolderNamesList ?? ((await service.ApiClient.Items.GetChildren(_parentFolderUri)
                                                 .ExecuteAsync(_cancellationTokenSource.Token))
                                             .Feed
                                             .WhereType<Folder>())
                                        .Select(folder => folder.Name).ToList();
            // The comparison ignores case, so an existing "Reports" blocks the name "reports".
            return childFolderNames.Where(name => name.Equals(newFolderName, StringComparison.OrdinalIgnoreCase)).Count() != 0;
        }

        private async Task<Uri> CreateSubFolder(string newFolderName)
        {
            var service = UploadService.Uploader;
            var folder = new Folder { Name = newFolderName };
            var createdFolder = await service.ApiClient.Items
                .CreateFolder(_parentFolderUri, folder, false, false)
                .ExecuteAsync(_cancellationTokenSource.Token);
            // Returns the url that the service reported for the created folder. This becomes
            // NewFolderUri.
            return createdFolder.url;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the URI is cleared. CreateFolderResult keeps its current value, which is NotSet
            // unless a creation already succeeded.
            NewFolderUri = null;
            Close();
        }

        void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
