namespace Onboard.UI.Messages
{
    public class TransferProcessMessage : BaseMessage
    {
        /// <summary>
        /// The status is set only by the constructor, so a sent message keeps it.
        /// </summary>
        public TransferProcessStati TransferProcessStatus { get; private set; }

        public TransferProcessMessage(TransferProcessStati transferProcessStatus)
        {
            this.TransferProcessStatus = transferProcessStatus;
        }
    }
}
