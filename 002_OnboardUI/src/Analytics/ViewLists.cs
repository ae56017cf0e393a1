/*
 * List names that form the last segment of View event names.
 */
namespace Onboard.UI.Analytics
{
    public enum ViewLists
    {
        Success,
        Errors,
        Cancelled,
        FailedPermissions
    }
}
