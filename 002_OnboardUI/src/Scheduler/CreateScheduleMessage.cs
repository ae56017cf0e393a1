/*
 * Message payload carrying a schedule identifier, its schedule state, a message id and the parent
 * view model; its constructor passes null to the base message.
 */
using Onboard.UI.Messages;
using Onboard.UI.ViewModels;

namespace Onboard.UI.Scheduler
{
    public class CreateScheduleMessage : BaseMessage
    {
        #region messaging related properties
        public string MessageId { get; set; }
        public ScheduleState ScheduleState { get; set; }
        public string ScheduleId { get; set; }
        public ParentBaseViewModel ParentViewModel { get; set; } 
        #endregion messaging related properties

        public CreateScheduleMessage() : base(null)
        {

        }
    }
}
