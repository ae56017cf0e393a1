using MeldaRix.Api.Client.Models;
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics
{
    /// <summary>
    /// This service provides a collection of events relevant to the migration tool
    /// </summary>
    public interface IPendoAnalyticsService
    {
        /// <summary>
        /// The list of all Pendo events sent by the tool.
        /// </summary>
        IAnalyticsEvents Events { get; }
        /// <summary>
        /// Takes the signed-in user and both control-plane values; the stub implementation ignores
        /// all of them.
        /// </summary>
        void NewSession(User user, string appControlPlane, string apiControlPlane);
        /// <summary>
        /// Sends one event built from Events; callers pass the object a getter returns.
        /// </summary>
        void SendTrackEvent(TrackEvent @event);
    }
}
