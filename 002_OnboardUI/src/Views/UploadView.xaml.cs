using System.Windows.Controls;

namespace Onboard.UI.Views
{
    /// <summary>
    /// A running transfer: its progress, its messages and the files in flight.
    /// </summary>
    public partial class UploadView : UserControl
    {
        public UploadView()
        {
            InitializeComponent();
        }
    }
}
