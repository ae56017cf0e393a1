/*
 * Builds the transfer-type events of the new transfer flow, naming each after a TransferType
 * member under the NewTransfer base.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    public class NewTransferEvents : PendoEvent, INewTransferEvents
    {
        #region Fields

        /// <summary>
        /// Public so that TransferSettingsEvents and TransferConfirmationEvents can build names
        /// under the same base; DataOnly yields SFMT/NewTransfer/Data.
        /// </summary>
        public const string EventBaseName = "NewTransfer";
        protected override string BaseName { get { return EventBaseName; } }

        #endregion Fields


        #region Properties

        public TrackEvent DataOnly { get { return CreateEvent(CreateFullName(TransferType.Data.ToString())); } }
        public TrackEvent DataPermissionsPersonalFolder { get { return CreateEvent(CreateFullName(TransferType.DataPersonal.ToString())); } }
        public TrackEvent DataPermissionsSharedFolder { get { return CreateEvent(CreateFullName(TransferType.DataShared.ToString())); } }

        #endregion Properties
    }
}
