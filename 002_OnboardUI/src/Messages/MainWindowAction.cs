/*
 * Requests for the main window: close it, show it or hide it.
 */
namespace Onboard.UI.Messages
{
    public enum MainWindowAction
    {
        Close,
        Show,
        Hide
    }
}
