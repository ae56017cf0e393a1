using Onboard.UI.ViewModels;
using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// Transfer Confirmation Events. These events track the usage of Transfer Confirmation feature.
    /// </summary>
    public interface ITransferConfirmationEvents
    {
        #region Methods

        /// <summary>
        /// Builds an event from the job's migration type only; no properties are attached.
        /// </summary>
        TrackEvent ExcludeTypes(TransferJobConfigViewModel config);
        /// <summary>
        /// Attaches the schedule and option flags; called when confirming a scheduled transfer.
        /// </summary>
        TrackEvent Schedule(TransferJobConfigViewModel config);
        /// <summary>
        /// Attaches the same flags as Schedule, under a different event name.
        /// </summary>
        TrackEvent Transfer(TransferJobConfigViewModel config);

        #endregion Methods
    }
}
