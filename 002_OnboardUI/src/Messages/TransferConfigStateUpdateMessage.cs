/*
 * Message carrying a new transfer configuration state and a flag for clearing old data.
 */
namespace Onboard.UI.Messages
{
    public class TransferConfigStateUpdateMessage : BaseMessage
    {
        public bool ClearOldData { get; set; }

        public TransferConfigState TransferConfigState { get; set; }
    }
}
