/*
 * Builds schedule-management events under the ManageSchedules base name, and every read of a
 * property makes a fresh TrackEvent.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class ManageSchedulesEvents : PendoEvent, IManageSchedulesEvents
    {
        #region Properties

        protected override string BaseName { get { return "ManageSchedules"; } }

        /// <summary>
        /// Manage uses the bare base name, SFMT/ManageSchedules, while the action events add a
        /// segment; for example, View gives SFMT/ManageSchedules/View.
        /// </summary>
        public TrackEvent Manage { get { return CreateEvent(BaseName); } }
        public TrackEvent View { get { return CreateEvent(CreateFullName(Actions.View.ToString())); } }
        public TrackEvent Delete { get { return CreateEvent(CreateFullName(Actions.Delete.ToString())); } }
        public TrackEvent Create { get { return CreateEvent(CreateFullName(Actions.Create.ToString())); } }
        public TrackEvent Edit { get { return CreateEvent(CreateFullName(Actions.Edit.ToString())); } }

        #endregion Properties
    }
}
