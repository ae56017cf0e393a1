using System.Windows.Controls;

namespace Onboard.UI.Views
{
    /// <summary>
    /// A finished transfer's summary, with the lists of what was and was not transferred.
    /// </summary>
    public partial class PostMigrationSummaryView : UserControl
    {
        public PostMigrationSummaryView()
        {
            InitializeComponent();
        }
    }
}
