/*
 * Internet Explorer document modes as numbers; None is 0, and every other member carries an
 * explicit value.
 */
namespace Onboard.UI.Helpers
{
    internal enum InternetExplorerVersion
    {
        None,

        IE7 = 7000,
        IE8 = 8000,
        IE8_Standards = 8888,
        IE9 = 9000,
        IE9_Standards = 9999,
        IE10 = 10000,
        IE10_Standards = 10001,
        IE11 = 11000,
        IE11_Edge = 11001
    }
}
