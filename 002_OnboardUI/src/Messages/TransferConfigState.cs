namespace Onboard.UI.Messages
{
    /// <summary>
    /// Steps in configuring a transfer, listed in order.
    /// </summary>
    public enum TransferConfigState
    {
        ChooseTransferType,
        PathSet,
        Summary
    }
}
