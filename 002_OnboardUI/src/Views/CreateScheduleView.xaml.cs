/*
 * Opens a window for the given schedule id. Its CreateScheduleViewModel gets a MessagingService
 * resolved from the shared Unity container, so that container must be set up before this window is
 * constructed.
 */
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.ViewModels;
using System.Windows;
using Unity;

namespace Onboard.UI.Views
{
    /// <summary>
    /// Interaction logic for CreateScheduleView.xaml
    /// </summary>
    public partial class CreateScheduleView : Window
    {
        public ScheduleInfo Schedule { get; set; }
        public CreateScheduleView(string scheduleId)
        {
            InitializeComponent();

            var viewModel = new CreateScheduleViewModel(UnityContainerProvider.Current.UnityContainer.Resolve<MessagingService>(), scheduleId);
            DataContext = viewModel;
        }
    }
}
