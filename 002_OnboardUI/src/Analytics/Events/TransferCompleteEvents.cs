/*
 * Builds events for the finished-transfer page under TransferComplete: one restart event and four
 * View events, one for each ViewLists member, each made fresh on read.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class TransferCompleteEvents : PendoEvent, ITransferCompleteEvents
    {
        #region Properties

        protected override string BaseName { get { return "TransferComplete"; } }

        public TrackEvent Restart { get { return CreateEvent(CreateFullName(nameof(Restart))); } }
        /// <summary>
        /// Enum values interpolate as their names, so this gives
        /// SFMT/TransferComplete/View/Success; ViewFailed below uses the Errors member instead.
        /// </summary>
        public TrackEvent ViewSuccessful { get { return CreateEvent(CreateFullName($"{Actions.View}/{ViewLists.Success}")); } }
        public TrackEvent ViewFailed { get { return CreateEvent(CreateFullName($"{Actions.View}/{ViewLists.Errors}")); } }
        public TrackEvent ViewCancelled { get { return CreateEvent(CreateFullName($"{Actions.View}/{ViewLists.Cancelled}")); } }
        public TrackEvent ViewFailedPermissions { get { return CreateEvent(CreateFullName($"{Actions.View}/{ViewLists.FailedPermissions}")); } }

        #endregion Properties
    }
}
