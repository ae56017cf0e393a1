namespace Onboard.UI.Messages
{
    /// <summary>
    /// Steps in configuring a transfer, listed in order.
    /// </summary>
    public enum TransferConfigState
    {
        ChooseTransferType,
        PathSet,
        Summary,
        /// <summary>
        /// No step applies, e.g. for a user who may not start transfers.
        /// </summary>
        Invalid
    }
}
