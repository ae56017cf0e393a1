using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Report issue events. These events track the usage of the report issue feature.
    /// </summary>
    public interface IHomeScreenEvents
    {
        #region Properties

        /// <summary>
        /// Tracks when the support button is clicked.
        /// </summary>
        TrackEvent GetSupport { get; }
        /// <summary>
        /// Tracks opening the privacy policy.
        /// </summary>
        TrackEvent PrivacyPolicy { get; }
        /// <summary>
        /// Tracks use of the report-issue feature.
        /// </summary>
        TrackEvent ReportIssue { get; }
        /// <summary>
        /// Tracks opening the user agreement.
        /// </summary>
        TrackEvent UserAgreement { get; }

        #endregion Properties
    }
}
