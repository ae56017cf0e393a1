/*
 * Login either through the UI, or silently with a Task that reports success.
 */
using System.Threading.Tasks;

namespace Onboard.UI.Views
{
    public interface ILoginWindow
    {
        void LoginUsingUI();

        Task<bool> TryAutoLoginWithoutUI();
    }
}
