/*
 * The two button appearances, Primary and Secondary.
 */
namespace Onboard.UI.ViewModels
{
    public enum ButtonStyle
    {
        Primary,
        Secondary
    }
}
