/*
 * Identifies one of four top-level views: home, new transfer, manage jobs and manage scheduler.
 */
namespace Onboard.UI.Messages
{
    public enum MainView
    {
        HomeView,
        NewTransferView,
        ManageJobsView,
        ManageSchedulerView
    }
}
