/*
 * Backs the window for creating or editing a schedule. It loads a stored schedule into seven
 * per-day lists of editable time slots starting with Monday, or for a new schedule a fresh id and
 * one default slot per day, and writes them back to JobScheduler.Current on save. The constructor
 * loads data for the given id. A later CreateScheduleMessage in the create state reloads it and
 * hands this view model, with its Cancel and Save buttons, to the message's parent view model.
 * Saving checks the name, rejects a name already used by another schedule, merges overlapping
 * slots per day into hour ranges, and then adds or updates the scheduler entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Onboard.UI.Extensions;
using Onboard.UI.Lib.Commands;
using Onboard.UI.Messages;
using Onboard.UI.Models;
using Onboard.UI.Resources;
using Onboard.UI.Scheduler;
using Onboard.UI.Services;
using Onboard.UI.Views;
using System.Collections.ObjectModel;
using MeldaRix.Sync.MigrationEngine;
using System.Windows;
using MeldaRix.Sync.MigrationEngine.Extensions;

namespace Onboard.UI.ViewModels
{
	public class CreateScheduleViewModel : BaseViewModel
	{
		#region Private Fields
		private string _name = string.Empty;
		private string _windowName = string.Empty;
		/// <summary>
		/// Id of the schedule being edited, or a new GUID string when creating; SaveChanges treats
		/// an id missing from SchedulersInfo as a new schedule.
		/// </summary>
		private string _scheduleId = string.Empty;
		/// <summary>
		/// Checked as the user types in the Name setter and again on save.
		/// </summary>
		private const int MaxScheduleNameLength = 64;

		#endregion

		#region Properties

		public ObservableCollection<DayAccessInfo> AccessDaysList { get; private set; }

		public ICommand CancelButtonCommand { get; private set; }
		public ICommand SaveButtonCommand { get; private set; }
		public ICommand AddTimeSlotCommand { get; private set; }
		private CreateScheduleMessage _currentMessage;
		/// <summary>
		/// Set only by HandleCreateScheduleMessage, so ChangeViewModel must not run before such a
		/// message arrives.
		/// </summary>
		private ParentBaseViewModel ParentViewModel { get; set; }
		
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;

				// The setter only shows or clears the error text; it is Save that refuses an
				// over-long name.
				if (_name.Length > MaxScheduleNameLength) 
				{ 
					NameLengthError = string.Format(AppResources.ScheduleNameLengthError, MaxScheduleNameLength);
                }
				else
					NameLengthError = "";
				OnPropertyChanged("Name");
            }
		}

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

		private string _nameLengthError;

		public string NameLengthError
		{
			get
			{
				return _nameLengthError;
			}

			set
			{
				_nameLengthError = value;
				OnPropertyChanged("NameLengthError");
			}
		}
    #endregion

		public CreateScheduleViewModel(MessagingService messagingService, string scheduleId) : base(messagingService)
		{
			AccessDaysList = new ObservableCollection<DayAccessInfo>();

			Messenger.Default.Register<CreateScheduleMessage>(this, HandleCreateScheduleMessage);
			CancelButtonCommand = new DelegateCommand(CancelCommandHandler);
			SaveButtonCommand = new DelegateCommand(SaveCommandHandler);
			AddTimeSlotCommand = new DelegateCommand(AddTimeSlotCommandHandler);

			InitializeData(scheduleId);
		}

		#region Message Handlers

		void HandleCreateScheduleMessage(CreateScheduleMessage message)
		{
			// Only handle show message for this view
			if (message.ScheduleState != ScheduleState.CreateSchedule)
			{
				return;
			}

			Logger.WriteAppLog("[HandleCreateScheduleMessage] Showing schedule view - " + (string.IsNullOrEmpty(message.ScheduleId) ? "create new" : "edit id: " + message.ScheduleId)).Forget();

			_currentMessage = message;
			ParentViewModel = message.ParentViewModel;
			ParentViewModel.Description = AppResources.CreateSchedule;
			ParentViewModel.SubDescription = string.Empty;
			// Reloads the slot lists for the message's id, replacing what the constructor loaded,
			// before the view is handed to the parent.
			InitializeData(message.ScheduleId);
			ChangeViewModel();
		}
		#endregion

		#region Private Methods

		void InitializeData(string id)
		{
			ScheduleInfo scheduleInfo = null;

			if (string.IsNullOrEmpty(id))
			{
				// our first default empty schedule
				// create a new guid and store it
				_scheduleId = System.Guid.NewGuid().ToString();

				Name = string.Empty;
				WindowName = AppResources.CreateNewSchedule;
			}
			else
			{
				_scheduleId = id;
				scheduleInfo = JobScheduler.Current.SchedulersInfo[id];
				Name = scheduleInfo.Name;
				WindowName = Name + AppResources.DashEdit;
			}

			AccessDaysList.Clear();
			// A single list of hours 0 to 23, shared as the start-hour choices by every slot this
			// method builds.
			List<HourInfo> fromHoursList = new List<HourInfo>();

			for (short i = 0; i <= 23; i++)
			{
				fromHoursList.Add(new HourInfo(i));
			}

			// Days are built Monday first, each later day taken from NextDay of the one before.
			DayOfWeek iterDay = DayOfWeek.Monday;
			for (int i = 0; i < 7; i++)
			{
				List<DaySlotInfo> accessSlotsList = new List<DaySlotInfo>();
				if (scheduleInfo != null)
				{
					// Each stored range becomes its own editable slot, so a stored day with no
					// ranges yields a day with no slots.
					foreach (Scheduler.DayAccessInfo storedDayAccessInfo in scheduleInfo.AllTimeSlots[iterDay])
					{
						DaySlotInfo daySlotInfo = new DaySlotInfo(iterDay, fromHoursList);
						if (storedDayAccessInfo.IsFullDayAccess)
						{
							daySlotInfo.IsFullDayAccess = true;
						}
						else if (storedDayAccessInfo.IsNoAccess)
						{
							daySlotInfo.IsNoAccess = true;
						}
						else
						{
							daySlotInfo.IsFullDayAccess = false;
							daySlotInfo.IsNoAccess = false;
							// Hours are matched by value, and FirstOrDefault leaves a selection
							// null when nothing matches; the end hour is looked up in the slot's
							// own ToHoursList, not in fromHoursList.
							daySlotInfo.SelectedFromHour = fromHoursList.Where(hour => hour.Hour == storedDayAccessInfo.StartHour).FirstOrDefault();
							daySlotInfo.SelectedToHour = daySlotInfo.ToHoursList.Where(hour => hour.Hour == storedDayAccessInfo.EndHour).FirstOrDefault();
						}

						accessSlotsList.Add(daySlotInfo);
					}
				}
				else
				{
					// A new schedule starts with a single default slot for each day.
					accessSlotsList.Add(new DaySlotInfo(iterDay, fromHoursList));
				}

				AccessDaysList.Add(new DayAccessInfo(iterDay, accessSlotsList));
				iterDay = iterDay.NextDay();
			}
		}

		void ChangeViewModel()
		{
			List<ButtonInfo> buttonInfos = new List<ButtonInfo>
			{
				new ButtonInfo()
				{
					Text = AppResources.ButtonText_Cancel,
					Command = CancelButtonCommand,
					ButtonStyle = ButtonStyle.Secondary
				},
				new ButtonInfo()
				{
					Text = AppResources.ButtonText_Save,
					Command = SaveButtonCommand,
					ButtonStyle = ButtonStyle.Primary
				},
			};

			ParentViewModel.UpdateChildViewModel(this, buttonInfos);
		}

		// Close window on cancel
		void CancelCommandHandler(object param)
		{
			(param as Window).Close();
		}

		// Save schedule and close window
		async void SaveCommandHandler(object param)
		{

			//Handle Name Error
			if(string.IsNullOrWhiteSpace(Name))
            {
				NameLengthError = AppResources.ScheduleNameEmptyError;
				return;
            }
			if(Name.Length > MaxScheduleNameLength)
            {
				NameLengthError = AppResources.ScheduleNameTooLongError;
				return;
            }
			else
				NameLengthError = "";

			// Finds any schedule whose name equals Name exactly, with case counting. The match
			// blocks saving only when it belongs to a different id, so an edited schedule can be
			// saved again under its own name.
			var existingNameScheduleInfo = JobScheduler.Current.SchedulersInfo.Where(schedule => (schedule.Value.Name.Equals(Name))).FirstOrDefault();
			if (existingNameScheduleInfo.Key != null && (existingNameScheduleInfo.Value.Id != _scheduleId && existingNameScheduleInfo.Value.Name.Equals(Name)))
			{
				DialogBox newMsg = new Views.DialogBox(Views.DialogType.Error, AppResources.ErrorText, AppResources.TwoSchedulesSameNameError, "OK");
				newMsg.ShowDialog();
				return;
			}

			ScheduleInfo scheduleInfo = null;
			try
			{
				// Any exception from merging or storing is logged and shown to the user, and the
				// window stays open.
				scheduleInfo = SaveChanges();
			}
			catch (System.Exception ex)
			{
				await Logger.WriteAppLog("[CreateSchedule] error in saving changes: " + ex.Message);
				DialogBox newMsg = new Views.DialogBox(Views.DialogType.Error, AppResources.ErrorInSavingSchedule, string.Format(AppResources.ErrorInSavingScheduleChanges, ex.Message), "OK");
				newMsg.ShowDialog();
				return;
			}

			await Logger.WriteAppLog("Created/updated schedule with id: " + scheduleInfo.Id);

			// On success the saved ScheduleInfo is put on the view before it closes, so the code
			// that opened the window can read the result.
			CreateScheduleView createScheduleView = param as CreateScheduleView;
			createScheduleView.Schedule = scheduleInfo;
			createScheduleView.Close();
			return;
		}

		ScheduleInfo SaveChanges()
		{
			ScheduleInfo mySchedulerInfo = null;
			bool newSchedule = false;

			if (JobScheduler.Current.SchedulersInfo.ContainsKey(_scheduleId))
			{
				mySchedulerInfo = JobScheduler.Current.SchedulersInfo[_scheduleId];
			}
			else
			{
				mySchedulerInfo = new ScheduleInfo();
				mySchedulerInfo.Id = _scheduleId;
				newSchedule = true;
			}

			mySchedulerInfo.Name = Name;
			short startHour = 0;
			short toHour = 0;

			foreach (DayAccessInfo accessDay in AccessDaysList)
			{
				List<Scheduler.DayAccessInfo> storedAccessList = new List<Scheduler.DayAccessInfo>();
				// Sorting by start hour places overlapping ranges next to each other for the merge
				// below.
				List<DaySlotInfo> accessSlots = accessDay.AccessSlotsList.OrderBy(daySlotInfo => daySlotInfo.SelectedFromHour.Hour).ToList();
				List<DaySlotInfo> validAccessSlots = new List<DaySlotInfo>();
				int accessListCount = accessSlots.Count;
				// A single slot is stored as it is; several are merged. The merge reads
				// accessSlots[0], so it relies on each day holding at least one slot.
				if (accessListCount == 1)
				{
					validAccessSlots.Add(accessSlots[0]);
				}
				else
				{
					DaySlotInfo mergedSlot = null;
					DaySlotInfo firstSlot = accessSlots[0];
					// A full-day or no-access first slot overrides all other slots of the day.
					if (firstSlot.IsFullDayAccess || firstSlot.IsNoAccess)
					{
						validAccessSlots.Add(firstSlot);
					}
					else
					{
						// Walks the sorted slots while keeping one open range in mergedSlot.
						// Example: for 9-12, 11-14 and 16-18, step one widens 9-12 to 9-14; at
						// step two 16 lies outside 9-14, so 9-14 is stored, 16-18 becomes the open
						// range, and it is stored on the last step.
						for (int i = 1; i < accessListCount; i++)
						{
							DaySlotInfo prevSlot = accessSlots[i - 1];
							DaySlotInfo currSlot = accessSlots[i];
						
							if (mergedSlot == null)
							{
								// mergedSlot is the day's own DaySlotInfo, so widening it also
								// changes the slot held in AccessDaysList.
								mergedSlot = prevSlot;
							}

							// A full-day or no-access slot found later throws away the ranges
							// gathered so far and becomes the day's only entry.
							if (currSlot.IsFullDayAccess || currSlot.IsNoAccess)
							{
								validAccessSlots.Clear();
								validAccessSlots.Add(currSlot);
								break;
							}
							else if (currSlot.SelectedFromHour.Hour >= mergedSlot.SelectedFromHour.Hour &&
								currSlot.SelectedFromHour.Hour <= mergedSlot.SelectedToHour.Hour)
							{
									
								// The start test is inclusive, so touching ranges such as 9-12 and
								// 12-15 merge into 9-15; a range that ends earlier is absorbed
								// without change.
								if (currSlot.SelectedToHour.Hour > mergedSlot.SelectedToHour.Hour)
								{
									// Widens the merged slot by selecting the later end hour from its
									// own list, which holds every hour after its start.
									mergedSlot.SelectedToHour = mergedSlot.ToHoursList.First(hour => hour.Hour == currSlot.SelectedToHour.Hour);
								}
							}
							else
							{
								validAccessSlots.Add(mergedSlot);
								mergedSlot = currSlot;
							}

							// The last pass stores the open range, because no later slot will push
							// it into the list.
							if (i == accessListCount - 1)
							{
								validAccessSlots.Add(mergedSlot);
							}
						}
					}
				}
				foreach (DaySlotInfo dayAccessSlot in validAccessSlots)
				{
					// A full day is stored as 0-24 and no access as 0-0; timed slots keep the
					// hours selected for them.
					if (dayAccessSlot.IsFullDayAccess)
					{
						startHour = 0;
						toHour = 24;
					}
					else if(dayAccessSlot.IsNoAccess)
                    {
						startHour = 0;
						toHour = 0;
					}
					else
					{
						startHour = dayAccessSlot.SelectedFromHour.Hour;
						toHour = dayAccessSlot.SelectedToHour.Hour;
					}

					storedAccessList.Add(new Scheduler.DayAccessInfo(startHour, toHour));
				}

				// The whole stored list for the day is replaced, which drops any earlier ranges.
				mySchedulerInfo.AllTimeSlots[accessDay.Day] = storedAccessList;
			}

			if (newSchedule)
			{
				JobScheduler.Current.AddScheduler(mySchedulerInfo);
			}
			else
			{
				JobScheduler.Current.UpdateScheduler(mySchedulerInfo);
			}

			return mySchedulerInfo;
		}

		/// <summary>
		/// The command parameter must be a DayOfWeek, and First needs that day to be in
		/// AccessDaysList; InitializeData adds all seven days.
		/// </summary>
		private void AddTimeSlotCommandHandler(object param)
		{
			DayOfWeek day = (DayOfWeek)param;

			DayAccessInfo dayAccessInfo = AccessDaysList.Where(accessInfo => accessInfo.Day == day).First();

			//We're creating an extra set of hours here since we need these to be separate entities
			List<HourInfo> fromHoursList = new List<HourInfo>();
			// End hours run from 1 to 24 so a slot can end at midnight, while start hours run from
			// 0 to 23.
			List<HourInfo> toHoursList = new List<HourInfo>();

			for (short i = 0; i <= 23; i++)
			{
				fromHoursList.Add(new HourInfo(i));
			}

			for (short i = 1; i <= 24; i++)
			{
				toHoursList.Add(new HourInfo(i));
			}

			dayAccessInfo.AddNewSlotInfo(fromHoursList, toHoursList);
		}
		#endregion
	}
}
