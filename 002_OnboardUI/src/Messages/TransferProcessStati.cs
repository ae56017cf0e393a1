namespace Onboard.UI.Messages
{
    /// <summary>
    /// Lifecycle states of a transfer process.
    /// </summary>
    public enum TransferProcessStati
    {
        New, 
        Started,
        Paused,
        Resumed,
        Cancelled,
        KillSwitch, 
        Completed
    }
}
