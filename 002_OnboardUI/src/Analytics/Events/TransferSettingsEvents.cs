/*
 * Builds the new transfer settings events, nesting a Setting segment under the base name of
 * NewTransferEvents.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class TransferSettingsEvents : PendoEvent, ITransferSettingsEvents
    {
        #region Properties

        /// <summary>
        /// Yields NewTransfer/Setting, so Refresh becomes SFMT/NewTransfer/Setting/Refresh.
        /// Changing EventBaseName moves these events as well.
        /// </summary>
        protected override string BaseName { get { return NewTransferEvents.EventBaseName + "/Setting"; } }

        public TrackEvent Refresh { get { return CreateEvent(CreateFullName(nameof(Refresh))); } }
        public TrackEvent CreateFolder { get { return CreateEvent(CreateFullName(nameof(CreateFolder))); } }
        public TrackEvent CreateSchedule { get { return CreateEvent(CreateFullName(nameof(CreateSchedule))); } }
        public TrackEvent Advanced { get { return CreateEvent(CreateFullName(nameof(Advanced))); } }

        #endregion Properties
    }
}
