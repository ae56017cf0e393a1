/*
 * Kinds of dialog: error, success, warning or info.
 */
namespace Onboard.UI.Views
{
    public enum DialogType
    {
        Error,
        Success,
        Warning,
        Info
    }
}
