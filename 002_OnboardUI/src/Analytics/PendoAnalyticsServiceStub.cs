/*
 * An analytics service that does nothing. Its send and session calls are empty, and Events returns
 * a new AnalyticsEventsStub on every read.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics
{

    /// <inheritdoc/>
    public class PendoAnalyticsServiceStub : IPendoAnalyticsService
    {
        public IAnalyticsEvents Events { get { return new AnalyticsEventsStub(); } }
        public void SendTrackEvent(TrackEvent @event) { }
        public void NewSession(User user, string appControlPlane, string apiControlPlane) { }
    }

}
