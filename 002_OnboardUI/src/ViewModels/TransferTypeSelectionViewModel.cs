/*
 * Runs the first step of the new-transfer flow, where the user picks a migration type. It comes
 * forward only when a ChooseTransferType state message arrives, and then puts itself into the
 * parent TransferJobConfigViewModel with a Cancel button. When the user goes on, the choice is
 * written to the parent, an analytics event is sent, and a PathSet state message moves the flow to
 * the next child.
 */
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.Views;
using Onboard.Utils;
using MeldaRix.Pendo.Client.Models;
using MeldaRix.Sync.MigrationEngine;
using Unity;
using System.Collections.Generic;

namespace Onboard.UI.ViewModels
{
    public class TransferTypeSelectionViewModel:ChildBaseViewModel
    {
        #region Public properties

        public MigrationType MigrationType { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Subscribing here is why the parent resolves this type in its own constructor: without an
        /// instance, ChooseTransferType messages would go unheard.
        /// </summary>
        public TransferTypeSelectionViewModel(MessagingService messagingService) : base(messagingService)
        {
            Messenger.Default.Register<TransferConfigStateUpdateMessage>(
                this, HandleTransferConfigStateUpdate);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The type is copied onto the parent resolved from the shared container before PathSet is
        /// sent, so later steps read the chosen type from the parent.
        /// </summary>
        public void ShowNextView()
        {
            UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>().MigrationType = MigrationType;
            SendAnalyticsEvent();
            _messagingService.SendMessage(new TransferConfigStateUpdateMessage { TransferConfigState = TransferConfigState.PathSet, ClearOldData = true });
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Only the ChooseTransferType state brings this view forward. All other states belong to other
        /// child views.
        /// </summary>
        private void HandleTransferConfigStateUpdate(TransferConfigStateUpdateMessage message)
        {
            if (message.TransferConfigState != TransferConfigState.ChooseTransferType)
            {
                return;
            }
            Logger.WriteAppLog("Showing Transfer type selection view");
            ShowThisView(message.ClearOldData);
        }
        #endregion

        #region Private methods

        private void ShowThisView(bool clearOldData)
        {
            var parentViewModel = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            // The parent shows the chosen header text, and the sub-description is cleared so text
            // from an earlier step does not stay on screen.
            parentViewModel.Description = AppResources.ChooseTransferType;
            parentViewModel.SubDescription = string.Empty;
            // The one button is Cancel, bound to the base class's GoHomeCommand and shown in the
            // secondary style.
            parentViewModel.UpdateChildViewModel(this, new List<ButtonInfo> { new ButtonInfo { Text = AppResources.ButtonText_Cancel, Command = GoHomeCommand, ButtonStyle = ButtonStyle.Secondary } });
        }

        private void SendAnalyticsEvent()
        {
            TrackEvent trackEvent = null;
            // Only the three listed types map to an event; any other MigrationType leaves
            // trackEvent null, and nothing is sent.
            switch (MigrationType)
            {
                case MigrationType.DataOnly:
                    trackEvent = AnalyticsService.Events.NewTransfer.DataOnly;
                    break;
                case MigrationType.WithOwnershipToPersonalFolders:
                    trackEvent = AnalyticsService.Events.NewTransfer.DataPermissionsPersonalFolder;
                    break;
                case MigrationType.WithOwnershipToSharedFolders:
                    trackEvent = AnalyticsService.Events.NewTransfer.DataPermissionsSharedFolder;
                    break;
            }

            if (trackEvent != null)
            {
                AnalyticsService.SendTrackEvent(trackEvent);
            }
        }
        #endregion


    }
}
