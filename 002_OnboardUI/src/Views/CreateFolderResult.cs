/*
 * Outcomes of creating a folder; GenericError is set apart at 100.
 */
namespace Onboard.UI.Views
{
    public enum CreateFolderResult
    {
        NotSet,
        Success,
        ParentFolderNotFound,
        AuthorizationError,
        GenericError = 100
    }
}
