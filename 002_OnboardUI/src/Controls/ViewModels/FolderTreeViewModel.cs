/*
 * Builds a lazily loaded tree of MeldaRix folders for a tree view. Each node wraps a
 * FolderViewModel that fetches its folder, and a node fetches and filters its subfolders only on
 * its first expansion, except the root, which loads them up front. The single-argument constructor
 * makes the root and subscribes it to login, logout, transfer-start and shared-only filter
 * messages, on which it clears or rebuilds the tree from
 * UploadService.Uploader.RootMeldaRixFolder. Every node also listens for FolderActionMessage to
 * refresh itself or create a subfolder. Nodes reported as not found detach from their parent's
 * Children, and dropped subtrees unsubscribe so they stop reacting to messages.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Resources;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using Onboard.UI.Views;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using static Onboard.UI.Controls.ViewModels.FolderViewModel;

namespace Onboard.UI.Controls.ViewModels
{
    public class FolderTreeViewModel : BaseViewModel
    {
        private bool _isExpanded;
        private bool _isSelected;
        /// <summary>
        /// Starts true so a node whose subfolders are not loaded yet still shows an expander.
        /// UpdateSubFolders sets it from whether any subfolder passes the filter.
        /// </summary>
        private bool _hasChildren = true;
        /// <summary>
        /// Set only by the single-argument constructor; it decides which FolderActionMessages the
        /// node accepts and blocks folder creation at this node.
        /// </summary>
        private bool _isRootFolder;
        /// <summary>
        /// Read by ShouldIncludeFolder and changed by ShowOnlySharedFolderInBrowseView messages.
        /// New child nodes start with false, so the filter only affects the children this node
        /// lists.
        /// </summary>
        private bool _showOnlySharedFolder = false;

        public FolderViewModel FolderViewModel { get; private set; }

        public bool HasChildren
        {
            get
            {
                return _hasChildren;
            }
            set
            {
                _hasChildren = value;
                OnPropertyChanged("HasChildren");
            }
        }

        /// <summary>
        /// The inverse of IsExpanded. The IsExpanded setter raises a change for both so bindings
        /// stay in step.
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return !_isExpanded;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                _isExpanded = value;

                // Subfolders are loaded only when an empty node is expanded; expanding again keeps
                // the existing Children. A setter cannot await, so the load runs unobserved and a
                // failure is only logged through the OnlyOnFaulted continuation.
                if (Children.Count == 0 && value)
                {
                    UpdateSubFolders().ContinueWith(task =>
                        Logger.WriteAppLog($"Erorr in updating subFolders. {task.Exception}"),
                        TaskContinuationOptions.OnlyOnFaulted
                    );
                }

                OnPropertyChanged("IsExpanded");
                OnPropertyChanged("IsExpandable");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                if (value)
                {
                    // A selected node overwrites the uploader's shared SelectedFolderViewModel;
                    // deselecting does not clear it.
                    UploadService.Uploader.SelectedFolderViewModel = this;
                }
            }
        }

        public ObservableCollection<FolderTreeViewModel> Children { get; set; }

        public ICommand InitializeTreeViewModelCommand { get; set; }

        public FolderTreeViewModel ParentFolderTreeViewModel { get; private set; }

        /// <summary>
        /// Root constructor: chains to the main constructor with no parent node, then marks the
        /// node as root and subscribes it to the session-level messages.
        /// </summary>
        public FolderTreeViewModel(MessagingService messagingService)
            : this(messagingService, false, null)
        {
            _isRootFolder = true;
            RegisterViewModel();
        }

        /// <summary>
        /// Every node, root or child, subscribes to FolderActionMessage here. The handler stays
        /// registered until UnregisterMessages or RemoveFolder releases it.
        /// </summary>
        public FolderTreeViewModel(MessagingService messagingService, bool isRoot = false, FolderTreeViewModel parentFolderTreeViewModel = null)
            : base(messagingService)
        {
            Children = new ObservableCollection<FolderTreeViewModel>();
            ParentFolderTreeViewModel = parentFolderTreeViewModel;

            Messenger.Default.Register<FolderActionMessage>(this, (FolderActionMessage message) =>
            {
                FolderActionMessageHandler(message);
            });

        }

        public void RegisterViewModel()
        {
            // The command runs Initialize on the root folder with lazy set to false, so the root's
            // subfolders load at once. It can run only while RootMeldaRixFolder is set.
            InitializeTreeViewModelCommand = new DelegateAsyncCommand(
                        async () => { await Initialize(UploadService.Uploader.RootMeldaRixFolder, false); },
                        () => { return CanInitialize(); }
                    );

            //At logout -> uploader.RootMeldaRixFolder = null; Clear tree view
            //At login -> HomeFolderSetMessage -> async reload tree view
            Messenger.Default.Register<HomeFolderSetMessage>(this, async (HomeFolderSetMessage action) =>
            {
                await RecieveHomeFolderSetMessage(action);
            });

            Messenger.Default.Register<SessionMessage>(this, (SessionMessage action) =>
            {
                ReceiveSessionMessage(action);
            });

            Messenger.Default.Register<TransferProcessMessage>(this, async (TransferProcessMessage action) =>
            {
                await ReceiveTransferProcessMessage(action);
            });

            Messenger.Default.Register<ShowOnlySharedFolderInBrowseView>(this, async (ShowOnlySharedFolderInBrowseView action) =>
            {
                await HandleShowOnlySharedFolderMessage(action);
            });
        }

        /// <summary>
        /// Recursive: releases the whole loaded subtree below this node. Only the root drops the
        /// session-level subscriptions, and every node drops FolderActionMessage.
        /// </summary>
        private void UnregisterMessages()
        {
            // Loaded descendants are dropped with this node, so they stop acting on messages too.
            foreach (var child in Children)
            {
                child.UnregisterMessages();
            }

            if (_isRootFolder)
            {
                Messenger.Default.Unregister<HomeFolderSetMessage>(this);
                Messenger.Default.Unregister<SessionMessage>(this);
                Messenger.Default.Unregister<TransferProcessMessage>(this);
            }

            Messenger.Default.Unregister<FolderActionMessage>(this);
        }

        public void DeleteChildFolder(FolderTreeViewModel childFolderTreeViewModel)
        {
            // Is initialized from its parent; so delete from
            // children collection
            Children.Remove(childFolderTreeViewModel);
        }

        private bool CanInitialize()
        {
            return UploadService.Uploader.RootMeldaRixFolder != null;
        }

        /// <summary>
        /// Unsubscribes each child subtree before emptying Children, so dropped nodes no longer
        /// answer FolderActionMessage. The node keeps its own subscriptions.
        /// </summary>
        private void Clear()
        {
            foreach (var child in Children) {
                child.UnregisterMessages();
            }

            Children.Clear();
        }

        /// <summary>
        /// The FolderViewModel is created only on the first call. Later calls reuse it, and because
        /// LoadFolderInfoAsync fetches only while Folder is null, the folder record is not fetched
        /// again.
        /// </summary>
        private async Task Initialize(Folder folder, bool lazy = true)
        {
            if (FolderViewModel == null)
            {
                FolderViewModel = new FolderViewModel(_messagingService)
                {
                    FolderUrl = folder.url
                };
            }

            var result = await this.FolderViewModel.LoadFolderInfoAsync();
            // A not-found result detaches this node. Other failures are reported inside
            // LoadFolderInfoAsync.
            if (result == LoadFolderResult.ItemNotFound)
            {
                RemoveFolder();
            }

            if (!lazy)
            {
                // Preload children
                await UpdateSubFolders();
            }
        }

        private bool IsSharedFolder(string folderName)
        {
            // Case-insensitive match against the two shared folder names.
            return folderName.Equals("Shared With Me", StringComparison.OrdinalIgnoreCase)
                || folderName.Equals("Shared Folders", StringComparison.OrdinalIgnoreCase);
        }

        //Check if folder should be included in the FolderTreeView.
        //Favorites folder should not be added
        private bool ShouldIncludeFolder(Folder folder)
        {
            if (folder == null)
            {
                return false;
            }

            // Excluded: the favorites folder by Id, any Id starting with "c-" in any case (for
            // example "C-12"), and, while the shared-only filter is on, every folder whose Name is
            // not a shared name.
            if (folder.Id.Equals("favorites", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (folder.Id.ToLower().StartsWith("c-"))
            {
                return false;
            }

            if (_showOnlySharedFolder && !IsSharedFolder(folder.Name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With loadFolder true this folder is fetched again with its children. RefreshFolder
        /// passes false because RefreshAsync has just made that fetch. A result other than Success
        /// stops here and leaves Children unchanged.
        /// </summary>
        private async Task UpdateSubFolders(bool loadFolder = true)
        {
            if (this.FolderViewModel.Folder == null)
            {
                // Invalid; shouldn't happen
                return;
            }
            if (loadFolder)
            {
                LoadFolderResult result = await this.FolderViewModel.LoadFolderInfoAsync(true);
                if (result == LoadFolderResult.ItemNotFound)
                {
                    RemoveFolder();
                    return;
                }
                else if (result != LoadFolderResult.Success)
                {
                    return;
                }
            }

            // One child node per Folder entry that passes the filter, sorted by FileName; OfType
            // drops non-folder items. The query is deferred, so the ToList below creates the nodes
            // exactly once.
            var subFolders = from i in this.FolderViewModel.Folder.Children.OfType<Folder>()
                             where ShouldIncludeFolder(i)
                             orderby i.FileName
                             select new FolderTreeViewModel(this._messagingService, false, this)
                             {
                                 FolderViewModel = new FolderViewModel(this._messagingService, i.url)
                             };

            var subFoldersFeed = subFolders.ToList();

            // Children.Count is not zero when the folders are expanded, closed, and expanded again.
            if (Children.Count == 0)
            {
                // Load up the children of the non-root folders as soon as possible
                foreach (FolderTreeViewModel folder in subFoldersFeed)
                {
                    // Children are fetched one after another, one awaited request each, and only
                    // successful ones are added. A missing child was never in Children, so its
                    // RemoveFolder call mainly unsubscribes it.
                    var result = await folder.FolderViewModel.LoadFolderInfoAsync();
                    if (result == LoadFolderResult.Success)
                    {
                        Children.Add(folder);
                    }
                    else if (result == LoadFolderResult.ItemNotFound)
                    {
                        // The folder was probably deleted from MeldaRix in another client
                        folder.RemoveFolder();
                    }
                }
            }
            // The count is taken from the filtered list, not from what was added. Example: 3
            // included subfolders, one not found, gives 2 children and HasChildren true.
            HasChildren = subFoldersFeed.Count != 0;
        }

        private async Task RecieveHomeFolderSetMessage(HomeFolderSetMessage action)
        {
            // Reloads the tree after login by running the root initialization command; the cast
            // relies on RegisterViewModel having set that command.
            await ((DelegateAsyncCommand)InitializeTreeViewModelCommand).ExecuteAsync();
        }

        private void ReceiveSessionMessage(SessionMessage action)
        {
            if (action.SessionMessageType == SessionMessageType.LogoutSucceeded)
            {
                Clear();
            }
        }

        private async Task ReceiveTransferProcessMessage(TransferProcessMessage action)
        {
            // On a transfer start the tree is emptied and rebuilt. Because Initialize reuses the
            // existing FolderViewModel, the root record is not fetched again, but its children
            // are.
            if (action.TransferProcessStatus == TransferProcessStatus.Started)
            {
                Clear();
                await ((DelegateAsyncCommand)InitializeTreeViewModelCommand).ExecuteAsync();
            }
        }

        private async Task HandleShowOnlySharedFolderMessage(ShowOnlySharedFolderInBrowseView message)
        {
            if (_showOnlySharedFolder == message.OnlySharedFolder)
            {
                // no need to refresh the view, with the same value
                return;
            }

            _showOnlySharedFolder = message.OnlySharedFolder;

            // Turning the filter off fetches this node again and rebuilds all children. Turning it
            // on filters the current Children in place without a fetch: only nodes whose
            // DisplayName is a shared name stay, and the rest are unsubscribed.
            if (!_showOnlySharedFolder)
            {
                // refresh the Folder treeView
                await RefreshFolder();
            }
            else
            {
                //remove non-shared-folder (shared with me | shared folder) 
                var sharedFolders = Children.Where(folder => IsSharedFolder(folder.FolderViewModel.DisplayName)).ToList();
                Children.Except(sharedFolders).ToList().ForEach(folder => folder.UnregisterMessages());
                Children.Clear();
                sharedFolders.ForEach(folder => Children.Add(folder));
            }
        }

        /// <summary>
        /// Every node receives each message. A child acts only on its own folder Id; the root acts
        /// only on a null, empty or whitespace Id. Example: Id "abc" reaches only the node whose
        /// Folder.Id is "abc".
        /// </summary>
        private async void FolderActionMessageHandler(FolderActionMessage message)
        {
            var folder = this.FolderViewModel.Folder;

            if (folder == null)
            {
                // invalid
                return;
            }

            if (!_isRootFolder && (message.FolderId != folder.Id))
            {
                // These are not the droids you are looking for.
                return;
            }

            if (_isRootFolder && !String.IsNullOrWhiteSpace(message.FolderId))
            {
                // root folder viewmodel should only handle messages with a null or empty folder GUID
                return;
            }

            switch (message.FolderAction)
            {
                case FolderAction.Refresh:
                    await RefreshFolder(message.DisplayError);
                    break;
                case FolderAction.CreateNew:
                    await HandleCreateFolderMessage();
                    break;
            }
        }

        /// <summary>
        /// Empties Children, fetches this folder with its children through RefreshAsync, then
        /// rebuilds Children from that data without another request. On OtherError Children stays
        /// empty.
        /// </summary>
        private async Task RefreshFolder(bool displayError = true)
        {
            Clear();

            LoadFolderResult result = await this.FolderViewModel.RefreshAsync(displayError);
            if (result == LoadFolderResult.ItemNotFound)
            {
                RemoveFolder();
            }
            else if (result == LoadFolderResult.Success)
            {
                await UpdateSubFolders(false);
            }
        }

        /// <summary>
        /// Creation is refused at the root with an error dialog. Otherwise the current children's
        /// display names go to the dialog, or null when there are none. The dialog is modal, so its
        /// result is read after it closes.
        /// </summary>
        private async Task HandleCreateFolderMessage()
        {
            if (_isRootFolder)
            {
                DialogBox dialog = new DialogBox(DialogType.Error, AppResources.ErrorText, AppResources.FolderCreationAtRootFolderError, "OK", false, null, true);
                dialog.ShowDialog();
                return;
            }

            List<String> childFolderDisplayNames = null;
            if (Children.Count != 0)
            {
                childFolderDisplayNames = Children.Select(folderTreeVM => folderTreeVM.FolderViewModel.DisplayName).ToList();
            }

            CreateMeldaRixFolderDialog createFolderDialog = new CreateMeldaRixFolderDialog(this.FolderViewModel.Folder.url, childFolderDisplayNames);
            createFolderDialog.ShowDialog();

            CreateFolderResult createFolderResult = createFolderDialog.CreateFolderResult;
            System.Uri newFolderUri = createFolderDialog.NewFolderUri;

            if (createFolderResult == CreateFolderResult.Success)
            {
                bool hasToAddNewFolderToList = false;

                // An expanded node, or one without children, gets the new node inserted directly.
                // A collapsed node fetches its folder data first and adds the node only if it
                // already has loaded Children, because an empty collapsed node loads everything,
                // including the new folder, on its next expansion.
                if (_isExpanded || !_hasChildren)
                {
                    hasToAddNewFolderToList = true;
                }
                else
                {
                    //The parent folder has been collapsed, we need to update the parent folder's children before adding this new folder
                    await this.FolderViewModel.RefreshAsync();
                    if (Children.Count > 0)
                    {
                        hasToAddNewFolderToList = true;
                    }
                }

                if (hasToAddNewFolderToList)
                {
                    FolderTreeViewModel newFolderTreeViewModel = new FolderTreeViewModel(_messagingService, false, this)
                    {
                        FolderViewModel = new FolderViewModel(_messagingService, newFolderUri)
                    };

                    var newFolderResult = await newFolderTreeViewModel.FolderViewModel.LoadFolderInfoAsync();
                    if (newFolderResult == LoadFolderResult.ItemNotFound)
                    {
                        //The newly created folder doesnt exist
                        newFolderTreeViewModel.RemoveFolder();
                        return;
                    }

                    // Adds the new node and sorts by DisplayName by clearing and refilling the
                    // collection, since ObservableCollection has no Sort method.
                    var newListChildren = Children.ToList();
                    newListChildren.Add(newFolderTreeViewModel);
                    var orderedListChildren = newListChildren.OrderBy(child => child.FolderViewModel.DisplayName).ToList();
                    Children.Clear();
                    orderedListChildren.ForEach(folder => Children.Add(folder));

                    // A collapsed node that had no children is expanded so the new folder shows.
                    // Children is already non-empty here, so the IsExpanded setter starts no
                    // second load.
                    if (!IsExpanded && !HasChildren)
                    {
                        IsExpanded = true;
                    }
                    HasChildren = true;

                    //Automatically Navigate the Browse View to the current location after New Folder Creation
                    newFolderTreeViewModel.IsSelected = true;
                }
            }
            else if (createFolderResult == CreateFolderResult.ParentFolderNotFound)
            {
                // The parent folder no longer exists on the server, so this node removes itself
                // from the tree.
                RemoveFolder();
            }
        }

        /// <summary>
        /// Only child nodes can be removed; the root, which has no parent node, is left as it is.
        /// It also unsubscribes the node from folder actions.
        /// </summary>
        private void RemoveFolder()
        {
            if (ParentFolderTreeViewModel == null)
            {
                return;
            }
            ParentFolderTreeViewModel.DeleteChildFolder(this);
            Messenger.Default.Unregister<FolderActionMessage>(this);
        }
    }
}
