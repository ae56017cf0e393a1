/*
 * Message carrying the view model to switch to, plus optional text passed to the base.
 */
using Onboard.UI.ViewModels;

namespace Onboard.UI.Messages
{
    public class ChangeViewModelMessage : BaseMessage
    {
        public BaseViewModel ViewModel;

        public ChangeViewModelMessage(BaseViewModel viewModel, string message = null)
            :base(message)
        {
            ViewModel = viewModel;
        }
    }
}
