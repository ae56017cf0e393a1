/*
 * WPF user control whose constructor only builds the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace Onboard.UI.Views
{
    public partial class SchedulesListView : UserControl
    {
        public SchedulesListView()
        {
            InitializeComponent();
        }
    }
}
