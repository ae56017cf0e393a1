/*
 * Code-behind for a WPF control that sends left-button releases on three images to commands of a
 * view model taken from a Unity container.
 */
using System.Windows.Controls;
using Onboard.UI.ViewModels;
using System.Windows.Input;
using Unity;

namespace Onboard.UI.Views
{
    public partial class HomeView : UserControl
    {
        HomeViewModel _viewModel;

        public HomeView()
        {
            InitializeComponent();
            // Every click handler below calls through this field, so the view model is resolved
            // once here.
            _viewModel = UnityContainerProvider.Current.UnityContainer.Resolve<HomeViewModel>();
        }

        private void NewTransferImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The command gets a null parameter.
            _viewModel.NewTransferCommand.Execute(null);
        }

        private void TransferQueueImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.TransferQueueCommand.Execute(null);
        }

        private void ManageScheduleImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.ManageSchedulersCommand.Execute(null);
        }
    }
}
