using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Session Events. These events track the usage of user session.
    /// </summary>
    public interface ISessionEvents
    {
        #region Properties

        /// <summary>
        /// Tracks a login.
        /// </summary>
        TrackEvent Login { get; }
        /// <summary>
        /// Tracks a login through the legacy path.
        /// </summary>
        TrackEvent LegacyLogin { get; }
        /// <summary>
        /// Tracks a logout.
        /// </summary>
        TrackEvent Logout { get; }

        #endregion Properties
    }
}
