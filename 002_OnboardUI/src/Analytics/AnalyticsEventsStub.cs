/*
 * Gathers one event factory per area of the tool behind IAnalyticsEvents. Each property is
 * getter-only and set once by its initializer when the instance is built, so every reader of the
 * same instance gets the same factory object for the instance's whole life.
 */
using Onboard.UI.Analytics.Events;

namespace Onboard.UI.Analytics
{
    /// <summary>
    /// The tool's events, one factory per area.
    /// </summary>
    public class AnalyticsEventsStub : IAnalyticsEvents
    {
        public ISessionEvents Session { get; } = new SessionEvents();
        public IHomeScreenEvents HomeScreen { get; } = new HomeScreenEvents();
        public INewTransferEvents NewTransfer { get; } = new NewTransferEvents();
        public ITransferSettingsEvents TransferSettings { get; } = new TransferSettingsEvents();
        public ITransferConfirmationEvents TransferConfirm { get; } = new TransferConfirmationEvents();
        public ITransferringEvents Transferring { get; } = new TransferringEvents();
        public ITransferCompleteEvents TransferComplete { get; } = new TransferCompleteEvents();
        public IManageTransferEvents ManageTransfer { get; } = new ManageTransferEvents();
        public IManageSchedulesEvents Schedules { get; } = new ManageSchedulesEvents();
    }
}
