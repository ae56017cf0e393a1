/*
 * Drives a read-only schedule dialog: it looks up the schedule by id in JobScheduler.Current,
 * titles the window with its name plus a view suffix, and hosts a ScheduleDetailsViewModel for the
 * same id as its content.
 */
using Onboard.UI.Services;
using Onboard.UI.Scheduler;
using Onboard.UI.Resources;

namespace Onboard.UI.ViewModels
{
	class ScheduleDetailsDialogViewModel : BaseViewModel
	{
		BaseViewModel _scheduleDetailsView;

		public BaseViewModel ScheduleDetailsView
		{
			get
			{
				return _scheduleDetailsView;
			}
			// Set once, in the constructor, with no change notification.
			private set
			{
				_scheduleDetailsView = value;
			}
		}

		string _windowName;

		public string WindowName
		{
			get
			{
				return _windowName;
			}
			set
			{
				_windowName = value;
				OnPropertyChanged("WindowName");
			}
		}

		public ScheduleDetailsDialogViewModel(MessagingService messagingService, string scheduleId) : base(messagingService)
		{
			var scheduleInfo = JobScheduler.Current.SchedulersInfo[scheduleId];
			WindowName = scheduleInfo.Name + AppResources.DashView;

			ScheduleDetailsView = new ScheduleDetailsViewModel(messagingService, scheduleId);
		}
	}
}
