/*
 * Builds confirmation events whose name depends on the configured migration type. For Transfer and
 * Schedule, the events also carry properties that sum up the chosen options. GetEventName maps
 * MigrationType to a TransferType segment under NewTransfer. GetPropertiesFromConfig collects the
 * option flags into a dictionary, which CreateEvent turns into strings.
 */
using Onboard.UI.Extensions;
using Onboard.UI.Scheduler;
using Onboard.UI.ViewModels;
using MeldaRix.Pendo.Client.Models;
using System.Collections.Generic;

namespace Onboard.UI.Analytics.Events
{
    /// <inheritdoc />
    public class TransferConfirmationEvents : PendoEvent, ITransferConfirmationEvents
    {
        #region Methods

        /// <summary>
        /// Sends only the name, for example SFMT/NewTransfer/Data/Confirm/ExcludeTypes, with no
        /// properties attached.
        /// </summary>
        public TrackEvent ExcludeTypes(TransferJobConfigViewModel config)
        {
            return CreateEvent(GetEventName(nameof(ExcludeTypes), config));
        }

        public TrackEvent Transfer(TransferJobConfigViewModel config)
        {
            return CreateEvent(GetEventName(nameof(Transfer), config), GetPropertiesFromConfig(config));
        }

        public TrackEvent Schedule(TransferJobConfigViewModel config)
        {
            return CreateEvent(GetEventName(nameof(Schedule), config), GetPropertiesFromConfig(config));
        }

        /// <summary>
        /// Builds the path NewTransfer/{type}/Confirm/{name}, and CreateEvent later adds the SFMT
        /// prefix. A null config throws when MigrationType is read.
        /// </summary>
        private string GetEventName(string name, TransferJobConfigViewModel config)
        {
            TransferType transferType;
            switch (config.MigrationType)
            {
                case MigrationType.DataOnly:
                    transferType = TransferType.Data;
                    break;
                case MigrationType.WithOwnershipToPersonalFolders:
                    transferType = TransferType.DataPersonal;
                    break;
                case MigrationType.WithOwnershipToSharedFolders:
                    transferType = TransferType.DataShared;
                    break;
                // Any MigrationType without a case here lands in Unknown, so the event is still
                // built, as NewTransfer/Unknown/Confirm/{name}.
                default:
                    transferType = TransferType.Unknown;
                    break;
            }
            // Example: WithOwnershipToSharedFolders with the name Schedule gives
            // NewTransfer/DataShared/Confirm/Schedule.
            return $"{NewTransferEvents.EventBaseName}/{transferType}/Confirm/{name}";
        }

        private Dictionary<object, object> GetPropertiesFromConfig(TransferJobConfigViewModel config)
        {
            var properties = new Dictionary<object, object>();
            // Records only whether a schedule was picked, not which schedule it was.
            properties.TryAdd(EventPropertyName.Schedule, config.SelectedSchedule != null);
            // Recurring is added only when a schedule exists, so an unscheduled transfer's event
            // carries no Recurring key at all.
            if (config.SelectedSchedule != null)
            {
                properties.TryAdd(EventPropertyName.Recurring, config.IsRecurrentJob);
            }
            properties.TryAdd(EventPropertyName.CreateRoot, config.UploadRootFolder);
            properties.TryAdd(EventPropertyName.SkipModified, config.IgnoreFilesModifiedOnSF);
            properties.TryAdd(EventPropertyName.SkipBefore, config.UseLowerModifiedDate);
            properties.TryAdd(EventPropertyName.SkipAfter, config.UseUpperModifiedDate);
            // The permission options go out only for the two permission migration types. A
            // DataOnly event has six properties, or five without a schedule; the other types add
            // four more.
            if (config.MigrationType != MigrationType.DataOnly)
            {
                properties.TryAdd(EventPropertyName.Ownership, config.MigrateOwnership);
                properties.TryAdd(EventPropertyName.UserPermissions, config.MigrateUsersPermission);
                properties.TryAdd(EventPropertyName.GroupPermissions, config.MigrateGroupsPermission);
                properties.TryAdd(EventPropertyName.ProvisionUsers, config.ProvisionUsers);
            }
            return properties;
        }

        #endregion Methods
    }
}
