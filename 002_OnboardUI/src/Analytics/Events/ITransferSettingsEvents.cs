using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Transfer Setting Events. These events track the usage of Transfer Setting feature.
    /// </summary>
    public interface ITransferSettingsEvents
    {
        #region Properties

        /// <summary>
        /// Tracks refreshing the folder list in transfer settings.
        /// </summary>
        TrackEvent Refresh { get; }
        TrackEvent CreateFolder { get; }
        /// <summary>
        /// Tracks creating a schedule from the settings page.
        /// </summary>
        TrackEvent CreateSchedule { get; }
        /// <summary>
        /// Tracks opening the advanced settings.
        /// </summary>
        TrackEvent Advanced { get; }

        #endregion Properties
    }
}
