using Onboard.UI.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Onboard.UI.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, and the messaging service it sends its messages through.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        protected MessagingService _messagingService;

        public BaseViewModel(MessagingService messagingService)
        {
            _messagingService = messagingService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
