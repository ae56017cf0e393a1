using System.Windows.Controls;

namespace Onboard.UI.Views
{
    /// <summary>
    /// The New Transfer summary: what the analysis found, before the transfer starts or is scheduled.
    /// </summary>
    public partial class PreMigrationSummaryView : UserControl
    {
        public PreMigrationSummaryView()
        {
            InitializeComponent();
        }
    }
}
