using MeldaRix.Pendo.Client.Models;

namespace Onboard.UI.Analytics.Events
{
    /// <summary>
    /// New Transfer Events. These events track the usage of the new Transfer feature.
    /// </summary>
    public interface INewTransferEvents
    {
        #region Properties

        /// <summary>
        /// Tracks crearing new transfer without permissions
        /// </summary>
        TrackEvent DataOnly { get; }

        /// <summary>
        /// Tracks crearing new transfer with permissions to personal folders
        /// </summary>
        TrackEvent DataPermissionsPersonalFolder { get; }

        /// <summary>
        /// Tracks crearing new transfer with permissions to shared folders
        /// </summary>
        TrackEvent DataPermissionsSharedFolder { get; }

        #endregion Properties
    }
}
