/*
 * Code-behind for the transfer type picker. It resolves its view model from the Unity container
 * and maps clicks on three elements to DataOnly, WithOwnershipToPersonalFolders or
 * WithOwnershipToSharedFolders. Each handler stores the chosen MigrationType before calling
 * ShowNextView, so the type is already set when ShowNextView runs.
 */
using Onboard.UI.ViewModels;
using Onboard.UI.Scheduler;
using System.Windows.Controls;
using System.Windows.Input;
using Unity;

namespace Onboard.UI.Views
{
    public partial class TransferTypeSelectionView : UserControl
    {
        private TransferTypeSelectionViewModel _viewModel;
        public TransferTypeSelectionView()
        {
            InitializeComponent();
            // Resolved after InitializeComponent, and every click handler depends on it being set.
            _viewModel = UnityContainerProvider.Current.UnityContainer.Resolve<TransferTypeSelectionViewModel>();
        }
        private void DataOnly_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.MigrationType = MigrationType.DataOnly;
            _viewModel.ShowNextView();
        }
        private void PersonalFolders_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.MigrationType = MigrationType.WithOwnershipToPersonalFolders;
            _viewModel.ShowNextView();
        }
        private void SharedFolders_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _viewModel.MigrationType = MigrationType.WithOwnershipToSharedFolders;
            _viewModel.ShowNextView();
        }
    }
}
