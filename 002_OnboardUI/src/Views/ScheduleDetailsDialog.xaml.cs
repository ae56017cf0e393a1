/*
 * Shows the details of one schedule: it builds a view model from the container's MessagingService
 * and the given id, binds it, and closes when OK is clicked.
 */
using Onboard.UI.ViewModels;
using System.Windows;
using Onboard.UI.Services;
using Unity;

namespace Onboard.UI.Views
{
    public partial class ScheduleDetailsDialog : Window
    {
        public ScheduleDetailsDialog(string scheduleId)
        {
            InitializeComponent();
            var vm = new ScheduleDetailsDialogViewModel(UnityContainerProvider.Current.UnityContainer.Resolve<MessagingService>(), scheduleId);
            this.DataContext = vm;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
