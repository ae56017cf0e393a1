using Onboard.UI.Messages;
using Onboard.UI.ViewModels;

namespace Onboard.UI.Scheduler
{
    /// <summary>
    /// Asks UploadViewModel to start the job.
    /// </summary>
    public class StartScheduledJobMessage : BaseMessage
    {
        public UploadJob UploadJob { get; set; }
    }

    /// <summary>
    /// Asks for the schedules list view inside the parent view model.
    /// </summary>
    public class ShowSchedulesListMessage : BaseMessage
    {
        public ParentBaseViewModel ParentViewModel { get; set; }
    }
}
