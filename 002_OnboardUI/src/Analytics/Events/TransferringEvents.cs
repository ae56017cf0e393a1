/*
 * Builds events for a transfer in progress under the base name Transferring: two list views plus
 * pause, resume and cancel.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class TransferringEvents : PendoEvent, ITransferringEvents
    {
        #region Properties

        protected override string BaseName { get { return "Transferring"; } }

        /// <summary>
        /// Gives SFMT/Transferring/View/Success. The same ViewLists suffixes appear under
        /// TransferComplete, and only the base name tells the two apart.
        /// </summary>
        public TrackEvent ViewSuccessful { get { return CreateEvent(CreateFullName($"{Actions.View}/{ViewLists.Success}")); } }
        public TrackEvent ViewErrors { get { return CreateEvent(CreateFullName($"{Actions.View}/{ViewLists.Errors}")); } }
        public TrackEvent Pause { get { return CreateEvent(CreateFullName(nameof(Pause))); } }
        public TrackEvent Resume { get { return CreateEvent(CreateFullName(nameof(Resume))); } }
        public TrackEvent Cancel { get { return CreateEvent(CreateFullName(nameof(Cancel))); } }

        #endregion Properties
    }
}
