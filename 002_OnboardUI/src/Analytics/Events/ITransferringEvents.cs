using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Transferring Events. These events track the usage of Transfer feature.
    /// </summary>
    public interface ITransferringEvents
    {
        #region Properties

        /// <summary>
        /// Tracks cancelling an active transfer.
        /// </summary>
        TrackEvent Cancel { get; }
        /// <summary>
        /// Tracks pausing an active transfer.
        /// </summary>
        TrackEvent Pause { get; }
        TrackEvent ViewErrors { get; }
        /// <summary>
        /// Tracks viewing successful items during a transfer.
        /// </summary>
        TrackEvent ViewSuccessful { get; }

        /// <summary>
        /// Tracks resume event for currently paused transfer
        /// </summary>
        TrackEvent Resume { get; }

        #endregion Properties
    }
}
