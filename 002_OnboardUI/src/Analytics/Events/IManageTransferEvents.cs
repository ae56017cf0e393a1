using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Manage Transfer Events. These events track the usage of Manage Transfer feature.
    /// </summary>
    public interface IManageTransferEvents
    {
        #region Properties

        /// <summary>
        /// Tracks navigation to the manage transfers page; the name is the base alone.
        /// </summary>
        TrackEvent ManageTransfer { get; }
        /// <summary>
        /// Tracks viewing a transfer.
        /// </summary>
        TrackEvent ViewTransfer { get; }
        /// <summary>
        /// Tracks cancelling a pending transfer.
        /// </summary>
        TrackEvent CancelPendingTransfer { get; }
        TrackEvent ClearTransfers { get; }
        /// <summary>
        /// Tracks starting a new transfer from the manage page.
        /// </summary>
        TrackEvent CreateNewTransfer { get; }

        #endregion Properties
    }
}
