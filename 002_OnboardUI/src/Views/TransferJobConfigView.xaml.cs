using System.Windows.Controls;

namespace Onboard.UI.Views
{
    /// <summary>
    /// The New Transfer frame: its description, error, current step and buttons.
    /// </summary>
    public partial class TransferJobConfigView : UserControl
    {
        public TransferJobConfigView()
        {
            InitializeComponent();
        }
    }
}
