/*
 * Gives callers an ILoginWindow, resolved from the Unity container so that its dependencies are
 * injected.
 */
using Onboard.UI.ViewModels;
using Unity;

namespace Onboard.UI.Views
{
    public class LoginWindowFactory
    {
        public ILoginWindow GetLoginWindow()
        {
            return UnityContainerProvider.Current.UnityContainer.Resolve<LoginWindow>();
        }
    }
}
