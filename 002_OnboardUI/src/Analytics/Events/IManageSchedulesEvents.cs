using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Manage Schedules Events. These events track the usage of Manage Schedule feature.
    /// </summary>
    public interface IManageSchedulesEvents
    {
        #region Properties

        /// <summary>
        /// Tracks creating a schedule.
        /// </summary>
        TrackEvent Create { get; }
        /// <summary>
        /// Tracks deleting a schedule.
        /// </summary>
        TrackEvent Delete { get; }

        /// <summary>
        /// Tracks navigation to manage schedules page.
        /// </summary>
        TrackEvent Manage { get; }

        /// <summary>
        /// Tracks viewing a schedule.
        /// </summary>
        TrackEvent View { get; }
        /// <summary>
        /// Tracks editing a schedule.
        /// </summary>
        TrackEvent Edit { get; }
        #endregion Properties
    }
}
