/*
 * A static front for the program's analytics. Every call goes to one PendoAnalyticsServiceStub,
 * created when the class is initialized, so all callers share it.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Pendo.Client.Models;
using Onboard.UI.Analytics;

namespace Onboard.UI.Services
{
    /// <summary>
    /// The program's analytics, handed on to its analytics service.
    /// </summary>
    public static class AnalyticsService
    {
        private static readonly IPendoAnalyticsService _service = new PendoAnalyticsServiceStub();

        /// <summary>
        /// The event factories come from the underlying service rather than being built here.
        /// </summary>
        public static IAnalyticsEvents Events => _service.Events;

        public static void SendTrackEvent(TrackEvent trackEvent)
        {
            _service.SendTrackEvent(trackEvent);
        }

        public static void NewSession(User user, string appControlPlane, string apiControlPlane)
        {
            _service.NewSession(user, appControlPlane, apiControlPlane);
        }
    }
}
