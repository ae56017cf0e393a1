/*
 * The states of a transfer process, from New through Completed, with values starting at zero.
 */
namespace Onboard.UI.Messages
{
    public enum TransferProcessStatus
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
