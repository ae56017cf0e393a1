/*
 * Message carrying notification details, which the sender sets after construction.
 */
using Onboard.UI.Models;

namespace Onboard.UI.Messages
{
    public class ShowNotificationMessage:BaseMessage
    {
        public NotificationDetail NotificationDetail { get; set; }
    }
}
