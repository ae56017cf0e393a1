using System.Windows.Controls;

namespace Onboard.UI.Views
{
    public partial class ManageFrameView : UserControl
    {
        public ManageFrameView()
        {
            InitializeComponent();
        }
    }
}
