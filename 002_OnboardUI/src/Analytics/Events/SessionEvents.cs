/*
 * Builds login and logout events with no base name. LegacyLogin nests under Login as
 * SFMT/Login/Legacy, and each read returns a new TrackEvent.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class SessionEvents : PendoEvent, ISessionEvents
    {
        #region Properties

        public TrackEvent Login { get { return CreateEvent(nameof(Login)); } }
        public TrackEvent LegacyLogin { get { return CreateEvent($"{nameof(Login)}/Legacy"); } }
        public TrackEvent Logout { get { return CreateEvent(nameof(Logout)); } }

        #endregion Properties
    }
}
