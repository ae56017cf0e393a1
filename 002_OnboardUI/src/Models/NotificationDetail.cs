/*
 * Notification text plus an optional button; ShowButton is true only when ButtonText is non-empty
 * and ButtonCommand is set.
 */
using System.Windows.Input;

namespace Onboard.UI.Models
{
    public class NotificationDetail
    {
        public string Message { get; set; }
        public string ButtonText { get; set; }
        public ICommand ButtonCommand { get; set; }
        public bool ShowButton => !string.IsNullOrEmpty(ButtonText) && ButtonCommand != null;
    }
}
