using Onboard.UI.Extensions;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine;
using Unity;
using Unity.Lifetime;

namespace Onboard.UI.ViewModels
{
	public class ManageSchedulesViewModel : ParentBaseViewModel
	{
		public ManageSchedulesViewModel(MessagingService messagingService) : base(messagingService)
		{
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<UpdateMainViewMessage>(this, ReceiveUpdateMainViewMessage);
			// Registering as container-controlled makes the schedules list view model a singleton,
			// and resolving it now lets it register for messages before any is sent.
			UnityContainerProvider.Current.UnityContainer.RegisterType<SchedulesListViewModel>(new ContainerControlledLifetimeManager()).Resolve<SchedulesListViewModel>();
		}

		/// <summary>
		///	Receives main view update message to determine whether this view should be displayed
		/// </summary>
		/// <param name="action">The Update Main View Message</param>
		private void ReceiveUpdateMainViewMessage(UpdateMainViewMessage action)
		{
			// Every main view listens for this message; only the manage-schedules view reacts.
			if (action.MainView != MainView.ManageSchedulerView)
			{
				return;
			}

			Logger.WriteAppLog("Showing manage schedules view").Forget();

			// Change view model
			SendChangeViewModelMessage();

			// The list is pushed only on first entry; later entries keep the current child view.
			if (ChildViewModel == null)
			{
				// First entry into the view should message the child to update views
				ShowSchedulesListView();
			}
		}

		private void SendChangeViewModelMessage()
		{
			_messagingService.SendMessage(new ChangeViewModelMessage(this, null));
		}

		/// <summary>
		/// Sends a message to schedules list view view model to show the schedules list view
		/// </summary>
		private void ShowSchedulesListView()
		{
			_messagingService.SendMessage(new ShowSchedulesListMessage
			{
				ParentViewModel = this
			});
		}
	}
}
