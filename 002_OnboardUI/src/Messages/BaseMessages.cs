/*
 * Message classes, each derived from BaseMessage, whose settable properties carry the data a
 * sender hands to whoever receives that message type. UpdateMainViewMessage,
 * MainWindowActionMessage and HomeFolderSetMessage are public; the others keep the default
 * internal access, so only this assembly can create or receive them.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Pipes.Packets;
using Onboard.UI.ViewModels;
using Onboard.UI.Scheduler;
using MeldaRix.Sync.MigrationEngine;
using System.Windows.Input;


namespace Onboard.UI.Messages
{
    #region PacketReceivedMessage
    class PacketReceivedMessage : BaseMessage
    {
        /// <summary>
        /// Carries a packet received over the named pipe to its subscribers.
        /// </summary>
        public IPacket Packet { get; set; }
    }
    #endregion

    #region FolderActionMessage
    /// <summary>
    /// The receiver gets the action, the id of the folder it targets, and a flag saying whether an
    /// error should be displayed.
    /// </summary>
    class FolderActionMessage : BaseMessage
    {
        public FolderAction FolderAction { get; set; }
        public string FolderId { get; set; }
        public bool DisplayError { get; set; }
    }
    #endregion

    #region ShowOnlySharedFolderInBrowseView
    class ShowOnlySharedFolderInBrowseView : BaseMessage
    {
        public bool OnlySharedFolder { get; set; }
        /// <summary>
        /// The optional text goes to the BaseMessage constructor; calling it with no argument
        /// passes null.
        /// </summary>
        public ShowOnlySharedFolderInBrowseView(string message = null) : base(message) { }
    }
    #endregion

    #region ShowPendingJobDetailsMessage
    class ShowPendingJobDetailsMessage : BaseMessage
    {
        /// <summary>
        /// Same four members as ShowTransferDetailsMessage, so only the class type tells a receiver
        /// which of the two was sent.
        /// </summary>
        public UploadJob UploadJob { get; set; }
        public ParentBaseViewModel ParentViewModel { get; set; }
        public string GoBackText { get; set; }
        public ICommand GoBackCommand { get; set; }
    }
    #endregion

    #region ShowTransferDetailsMessage
    class ShowTransferDetailsMessage : BaseMessage
    {
        public UploadJob UploadJob { get; set; }
        public ParentBaseViewModel ParentViewModel { get; set; }
        public string GoBackText { get; set; }
        public ICommand GoBackCommand { get; set; }
    }
    #endregion

    #region ShowTrayNotificationMessage
    class ShowTrayNotificationMessage : BaseMessage
    {
        public string Title { get; set; }
        public string SubText { get; set; }
    }
    #endregion

    #region ShowUploadInProgressMessage
    class ShowUploadInProgressMessage : BaseMessage
    {
        public ParentBaseViewModel ParentViewModel { get; set; }
        public string GoBackText { get; set; }
        public ICommand GoBackCommand { get; set; }
    }
    #endregion

    #region UploadDoneMessage
    class UploadDoneMessage : BaseMessage
    {
        public UploadJob UploadJob { get; set; }
    }
    #endregion

    #region UpdateMainViewMessage
    public class UpdateMainViewMessage : BaseMessage
    {
        public MainView MainView { get; set; }
    }
    #endregion

    #region MainWindowActionMessage
    public class MainWindowActionMessage : BaseMessage
    {
        public MainWindowAction MainWindowAction { get; set; }

        /// <summary>
        /// The base text is always null here, and since there is no parameterless constructor every
        /// sender must supply an action.
        /// </summary>
        public MainWindowActionMessage(MainWindowAction action) : base(null)
        {
            MainWindowAction = action;
        }
    }
    #endregion

    #region HomeFolderSetMessage
    /// <summary>
    /// Declares no members, so beyond what BaseMessage holds, the message type itself is the whole
    /// content.
    /// </summary>
    public class HomeFolderSetMessage : BaseMessage
    {
    }
    #endregion

    #region ShowFeedbackMessage
    class ShowFeedbackMessage : BaseMessage
    {
        public bool UserInitiated { get; set; }
    }
    #endregion
}
