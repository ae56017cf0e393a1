/*
 * Message carrying a session event kind, fixed at construction. Its base text starts as null.
 */
namespace Onboard.UI.Messages
{
    public class SessionMessage : BaseMessage
    {
        public SessionMessageType SessionMessageType { get; private set; }

        public SessionMessage (SessionMessageType messageType)
        {
            this.SessionMessageType = messageType;
        }
    }
}
