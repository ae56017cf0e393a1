using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Transfer Complete Events. These events track the usage of Transfer Complete feature.
    /// </summary>
    public interface ITransferCompleteEvents
    {
        #region Properties

        /// <summary>
        /// Tracks when a user restarts a migration from the transfer complete page.
        /// </summary>
        TrackEvent Restart { get; }
        /// <summary>
        /// Tracks viewing the cancelled items list.
        /// </summary>
        TrackEvent ViewCancelled { get; }
        /// <summary>
        /// Tracks viewing the failed items list.
        /// </summary>
        TrackEvent ViewFailed { get; }
        TrackEvent ViewSuccessful { get; }
        /// <summary>
        /// Tracks viewing the list of permission failures.
        /// </summary>
        TrackEvent ViewFailedPermissions { get; }

        #endregion Properties
    }
}
