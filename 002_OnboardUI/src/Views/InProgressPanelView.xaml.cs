using System.Windows.Controls;

namespace Onboard.UI.Views
{
    /// <summary>
    /// The running transfer's counts, rate and time left.
    /// </summary>
    public partial class InProgressPanelView : UserControl
    {
        public InProgressPanelView()
        {
            InitializeComponent();
        }
    }
}
