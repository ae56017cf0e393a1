/*
 * Base for the app's messenger messages, adding an optional text payload to MvvmLight's
 * MessageBase.
 */
namespace Onboard.UI.Messages
{
    public abstract class BaseMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public BaseMessage(string message = null)
        {
            this.Message = message;
        }

        public string Message { get; set; }
    }
}
