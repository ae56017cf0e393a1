/*
 * Builds the home screen's analytics events. Each getter makes a new TrackEvent named after its
 * property, with no page segment because BaseName stays null, so PrivacyPolicy becomes
 * SFMT/PrivacyPolicy.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class HomeScreenEvents : PendoEvent, IHomeScreenEvents
    {
        #region Properties

        public TrackEvent PrivacyPolicy { get { return CreateEvent(nameof(PrivacyPolicy)); } }
        public TrackEvent UserAgreement { get { return CreateEvent(nameof(UserAgreement)); } }
        public TrackEvent ReportIssue { get { return CreateEvent(nameof(ReportIssue)); } }
        public TrackEvent GetSupport { get { return CreateEvent(nameof(GetSupport)); } }

        #endregion Properties
    }
}
