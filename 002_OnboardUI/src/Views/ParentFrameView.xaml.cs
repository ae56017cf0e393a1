using System.Windows.Controls;

namespace Onboard.UI.Views
{
    /// <summary>
    /// The frame of a parent view model (new transfer, manage jobs, manage schedules): its description, current
    /// step and buttons.
    /// </summary>
    public partial class ParentFrameView : UserControl
    {
        public ParentFrameView()
        {
            InitializeComponent();
        }
    }
}
