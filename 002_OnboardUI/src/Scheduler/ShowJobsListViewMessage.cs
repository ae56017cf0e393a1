/*
 * Message payload carrying only a parent view model; its constructor passes null to the base
 * message.
 */
using Onboard.UI.Messages;
using Onboard.UI.ViewModels;

namespace Onboard.UI.Scheduler
{
    public class ShowJobsListViewMessage : BaseMessage
    {

        #region messaging related properties
        public ParentBaseViewModel ParentViewModel { get; set; } 
        #endregion messaging related properties

        public ShowJobsListViewMessage() : base(null)
        {

        }
    }
}
