/*
 * Message reporting a transfer process status, set once in the constructor. Its base text starts
 * as null.
 */
namespace Onboard.UI.Messages
{
    public class TransferProcessMessage : BaseMessage
    {
        public TransferProcessStatus TransferProcessStatus { get; private set; }

        public TransferProcessMessage(TransferProcessStatus transferProcessStatus)
        {
            this.TransferProcessStatus = transferProcessStatus;
        }
    }
}
