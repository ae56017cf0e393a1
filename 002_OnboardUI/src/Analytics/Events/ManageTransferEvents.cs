/*
 * Builds transfer-management events under the base name ManageTransfer. That name comes from the
 * property name through nameof, so renaming the property renames every event here.
 */
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class ManageTransferEvents : PendoEvent, IManageTransferEvents
    {
        #region Properties

        protected override string BaseName { get { return nameof(ManageTransfer); } }

        public TrackEvent ManageTransfer { get { return CreateEvent(BaseName); } }
        public TrackEvent ViewTransfer { get { return CreateEvent(CreateFullName(Actions.View.ToString())); } }
        /// <summary>
        /// Nests two more segments under View, giving SFMT/ManageTransfer/View/Pending/Cancel.
        /// </summary>
        public TrackEvent CancelPendingTransfer { get { return CreateEvent(CreateFullName($"{Actions.View}/Pending/Cancel")); } }
        public TrackEvent ClearTransfers { get { return CreateEvent(CreateFullName("Clear")); } }
        /// <summary>
        /// The literal "Create" equals the name of Actions.Create, giving
        /// SFMT/ManageTransfer/Create.
        /// </summary>
        public TrackEvent CreateNewTransfer { get { return CreateEvent(CreateFullName("Create")); } }

        #endregion Properties
    }
}
