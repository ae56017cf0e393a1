/*
 * Code-behind for the jobs list view; it only loads the markup.
 */
using System.Windows.Controls;

namespace Onboard.UI.Views
{
    public partial class JobsListView : UserControl
    {
        public JobsListView()
        {
            InitializeComponent();
        }
    }
}
