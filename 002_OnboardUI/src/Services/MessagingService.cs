using GalaSoft.MvvmLight.Messaging;

namespace Onboard.UI.Services
{
    /// <summary>
    /// Sends messages to MvvmLight's default messenger, where every receiver registers.
    /// </summary>
    public class MessagingService
    {
        public void SendMessage<T>(T message)
        {
            Messenger.Default.Send(message);
        }
    }
}
