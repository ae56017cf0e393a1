using System.Windows.Controls;

namespace Onboard.UI.Views
{
    /// <summary>
    /// The New Transfer step that picks the source folders, the destination and the options.
    /// </summary>
    public partial class BrowseView : UserControl
    {
        public BrowseView()
        {
            InitializeComponent();
        }
    }
}
