/*
 * Shows a stored schedule read-only. The constructor reads it from JobScheduler.Current by id, and
 * Load turns each day's ranges into one line of text: all day, no access, or 12-hour ranges
 * separated by commas.
 */
using System.Collections.ObjectModel;
using System.Text;
using Onboard.UI.Messages;
using Onboard.UI.Resources;
using Onboard.UI.Services;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Scheduler;
using Onboard.UI.Models;
using System.Windows.Input;
using Onboard.UI.Views;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine;
using System.Windows;
using System.Linq;

namespace Onboard.UI.ViewModels
{
	public class ScheduleDetailsViewModel : BaseViewModel
	{
		public ObservableCollection<ViewDayAccessInfo> AccessInfoDetails { get; private set; }

		public ScheduleDetailsViewModel(MessagingService messagingService, string scheduleId) : base(messagingService)
		{
			AccessInfoDetails = new ObservableCollection<ViewDayAccessInfo>();

			ScheduleInfo scheduleInfo = JobScheduler.Current.SchedulersInfo[scheduleId];
			Load(scheduleInfo);
		}

		/// <summary>
		/// Example: 0 and 24 give 12 AM, 12 gives 12 PM, and 15 gives 3 PM.
		/// </summary>
		public string FormatTime(int hour)
		{
			if (hour == 12)
				return "12 PM";
			else if (hour == 24 || hour == 0)
				return "12 AM";
			else if (hour <= 12)
				return hour.ToString() + " AM";
			else
				return (hour - 12).ToString() + " PM";
		}

		public void Load(ScheduleInfo scheduleInfo)
		{
			AccessInfoDetails.Clear();

			foreach (var daysAccessList in scheduleInfo.AllTimeSlots)
			{
				ViewDayAccessInfo viewDayAccessInfo = new ViewDayAccessInfo();
				viewDayAccessInfo.Day = daysAccessList.Key;

				// Both flags start true, and each slot clears what it rules out: a timed slot
				// clears both, a full-day slot clears noAccess, and a no-access slot clears
				// allDay.
				bool allDay = true;
				bool noAccess = true;
				StringBuilder dayAccessTimeSlots = new StringBuilder();

				foreach (var daySlotInfo in daysAccessList.Value)
				{
					if (!daySlotInfo.IsFullDayAccess && !daySlotInfo.IsNoAccess)
					{
						var accessText = FormatTime(daySlotInfo.StartHour) + " - " + FormatTime(daySlotInfo.EndHour);
						if (dayAccessTimeSlots.Length > 0)
						{
							dayAccessTimeSlots.Append(", ");
						}
						dayAccessTimeSlots.Append(accessText);

						noAccess = false;
						allDay = false;
					}
					else if (daySlotInfo.IsFullDayAccess)
					{
						noAccess = false;
					}
					else
					{
						allDay = false;
					}
				}

				string accessSlotsText = string.Empty;
				// All day wins when no slot cleared it, which includes a day with no slots, and
				// also when only full-day and no-access slots are present. No access needs every
				// slot to be no-access. Otherwise the ranges are shown, so 9-14 and 16-18 give 9
				// AM - 2 PM, 4 PM - 6 PM.
				if (allDay || (!noAccess && dayAccessTimeSlots.Length == 0))
				{
					accessSlotsText = AppResources.AllDay;
				}
				else if (noAccess)
				{
					accessSlotsText = AppResources.NoAccess;
				}
				else
				{
					accessSlotsText = dayAccessTimeSlots.ToString();
				}

				viewDayAccessInfo.AccessText = accessSlotsText;

				AccessInfoDetails.Add(viewDayAccessInfo);
			}
		}
	}
}
