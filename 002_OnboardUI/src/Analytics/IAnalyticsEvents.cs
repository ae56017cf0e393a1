using Onboard.UI.Analytics.Events;

namespace Onboard.UI.Analytics
{
    /// <summary>
    /// Reprensets all the Pendo events that can be sent by the migration tool.
    /// </summary>
    public interface IAnalyticsEvents
    {
        /// <summary>
        /// Events for Login/Logout
        /// </summary>
        ISessionEvents Session { get; }

        /// <summary>
        /// Events for the home screen links: support, issue reporting, privacy policy and user
        /// agreement.
        /// </summary>
        IHomeScreenEvents HomeScreen { get; }

        /// <summary>
        /// New Transfer events for transfer actions
        /// </summary>
        INewTransferEvents NewTransfer { get; }

        /// <summary>
        /// Settings related events in the new transfer page
        /// </summary>
        ITransferSettingsEvents TransferSettings { get; }

        /// <summary>
        /// Events for the confirmation of a scheduled new transfer
        /// </summary>
        ITransferConfirmationEvents TransferConfirm { get; }

        /// <summary>
        /// Events for monitoring transfers that are active
        /// </summary>
        ITransferringEvents Transferring { get; }

        /// <summary>
        /// Events for monitoring transfers that have recently completed
        /// </summary>
        ITransferCompleteEvents TransferComplete { get; }

        /// <summary>
        /// Events for all the manage transfer pages.
        /// </summary>
        IManageTransferEvents ManageTransfer { get; }


        /// <summary>
        /// Events for all the manage schedules pages.
        /// </summary>
        IManageSchedulesEvents Schedules { get; }

    }
}
