/*
 * Folder actions: refreshing a folder listing or creating a new folder.
 */
namespace Onboard.UI.Messages
{
    internal enum FolderAction
    {
        Refresh,
        CreateNew
    }
}
