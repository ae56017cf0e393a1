/*
 * View models for per-day access scheduling. Each DaySlotInfo holds one time window for a day, or
 * a full-day or no-access choice, and DayAccessInfo keeps the list of such slots for one weekday.
 * Choosing a start hour in a slot rebuilds its end-hour choices and preselects the earliest one.
 * DayAccessInfo listens to every slot it keeps: once a slot is marked full-day or no-access it
 * becomes the day's only slot and adding slots is disabled, and clearing both flags enables adding
 * again. Both classes raise PropertyChanged so bound views refresh.
 */
using Onboard.UI.Models;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows.Resources;

namespace Onboard.UI.ViewModels
{
    /// <summary>
    /// One time window for a day, or a full-day or no-access choice that hides the hour pickers
    /// through ShowTimeSelection.
    /// </summary>
    public class DaySlotInfo : INotifyPropertyChanged
    {
        public DayOfWeek Day { get; set; }       

        private bool _isFullDayAcess = false;
        public bool IsFullDayAccess
        {
            get
            {
                return _isFullDayAcess;
            }

            set
            {
                _isFullDayAcess = value;
                // ShowTimeSelection takes the opposite of the value just set, so whichever of the
                // two flags was set last decides it.
                ShowTimeSelection = !value;
                OnPropertyChanged("IsFullDayAccess");
            }
        }

        private bool _isNoAcess = false;
        public bool IsNoAccess
        {
            get
            {
                return _isNoAcess;
            }

            set
            {
                _isNoAcess = value;
                ShowTimeSelection = !value;
                OnPropertyChanged("IsNoAccess");
            }
        }

        private bool _showTimeSelection = false;

        public bool ShowTimeSelection
        {
            get
            {
                return _showTimeSelection;
            }
            set
            {
                _showTimeSelection = value;
                OnPropertyChanged("ShowTimeSelection");
            }
        }

        /// <summary>
        /// Start hours offered for the slot, copied from the constructor's list; it must not be
        /// empty, since the constructor selects its first item.
        /// </summary>
        public ObservableCollection<HourInfo> FromHoursList { get; set; }

        public ObservableCollection<HourInfo> ToHoursList { get; set; }

        private HourInfo _selectedFromHour = null;
        public HourInfo SelectedFromHour
        {
            get
            {
                return _selectedFromHour;
            }
            set
            {
                _selectedFromHour = value;
                                
                // Each new start hour rebuilds the end-hour choices, so every end hour falls after
                // the start.
                ToHoursList.Clear();
                // Hours run up to 24 inclusive, so a start hour of 9 yields end hours 10 through
                // 24, fifteen items.
                for (short i = (short)(SelectedFromHour.Hour + 1); i <= 24; i++)
                {
                    ToHoursList.Add(new HourInfo(i));
                }

                // Preselects the earliest end hour, one past the start; this needs at least one
                // item, so the start hour must be below 24.
                SelectedToHour = ToHoursList.ElementAt(0);

                OnPropertyChanged("ToHoursList");
                OnPropertyChanged("SelectedFromHour");
            }
        }

        private HourInfo _selectedToHour = null;
        public HourInfo SelectedToHour
        {
            get
            {
                return _selectedToHour;
            }
            set
            {
                _selectedToHour = value;
                OnPropertyChanged("SelectedToHour");
            }
        }

        public DaySlotInfo(DayOfWeek day, List<HourInfo> fromHoursList, List<HourInfo> toHoursList = null, bool isFullDayAccess = false)
        {
            // Set through the property so ShowTimeSelection starts as the opposite of
            // isFullDayAccess; with the default of false the hour pickers are shown.
            IsFullDayAccess = isFullDayAccess;
            Day = day;

            FromHoursList = new ObservableCollection<HourInfo>();
            ToHoursList = new ObservableCollection<HourInfo>();

            fromHoursList.ForEach(FromHoursList.Add);

            if (toHoursList != null)
            {
                toHoursList.ForEach(ToHoursList.Add);
            }

            // Selecting the first start hour runs its setter, which fills ToHoursList and selects
            // the first end hour, so a new slot begins with both hours chosen.
            SelectedFromHour = FromHoursList.ElementAt(0);
              
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Holds the slots for one weekday and keeps the rule that a full-day or no-access slot stands
    /// alone.
    /// </summary>
    public class DayAccessInfo : INotifyPropertyChanged
    {
        public DayOfWeek Day { get; private set; }

        /// <summary>
        /// Every slot kept here has SlotInfo_PropertyChanged attached.
        /// </summary>
        public ObservableCollection<DaySlotInfo> AccessSlotsList { get; private set; }        

        public DayAccessInfo(DayOfWeek day, params DaySlotInfo[] slotsInfo)
        {
            Day = day;
            AccessSlotsList = new ObservableCollection<DaySlotInfo>();

            // The first full-day or no-access slot discards the slots read before it, becomes the
            // only entry and ends the loop, so later slots are dropped; for example, slots A, B
            // (full day), C keep just B.
            foreach (var slotInfo in slotsInfo)
            {
                if (slotInfo.IsFullDayAccess || slotInfo.IsNoAccess)
                {
                    AccessSlotsList.Clear();
                    AccessSlotsList.Add(slotInfo);
                    NewSlotLinkEnabled = false;
                    break;
                }

                AccessSlotsList.Add(slotInfo);
            }

            // Handlers are attached only after filtering, so discarded slots are not listened to.
            foreach (var info in AccessSlotsList)
            {
                info.PropertyChanged += SlotInfo_PropertyChanged;
            }
        }

        public DayAccessInfo(DayOfWeek day, List<DaySlotInfo> slotsInfo)
        {
            Day = day;
            AccessSlotsList = new ObservableCollection<DaySlotInfo>();

            // Same filtering as the params constructor, applied to a list.
            foreach (var slotInfo in slotsInfo)
            {
                if (slotInfo.IsFullDayAccess || slotInfo.IsNoAccess)
                {
                    AccessSlotsList.Clear();
                    AccessSlotsList.Add(slotInfo);
                    NewSlotLinkEnabled = false;
                    break;
                }

                AccessSlotsList.Add(slotInfo);
            }

            foreach (var info in AccessSlotsList)
            {
                info.PropertyChanged += SlotInfo_PropertyChanged;
            }
        }

        /// <summary>
        /// Starts enabled and is set to false while a full-day or no-access slot is present.
        /// </summary>
        private bool _newSlotLinkEnabled = true;

        public bool NewSlotLinkEnabled
        {
            get
            {
                return _newSlotLinkEnabled;
            }

            set
            {
                _newSlotLinkEnabled = value;
                OnPropertyChanged("NewSlotLinkEnabled");
            }
        }

        public void AddNewSlotInfo(List<HourInfo> fromHoursList, List<HourInfo> toHoursList)
        {
            // Created with isFullDayAccess left at false, so the slot starts with its hour pickers
            // shown.
            var newDaySlotInfo = new DaySlotInfo(Day, fromHoursList, toHoursList);
            AccessSlotsList.Add(newDaySlotInfo);

            if (newDaySlotInfo.IsFullDayAccess || newDaySlotInfo.IsNoAccess)
            {
                NewSlotLinkEnabled = false;

                // Handlers come off every old slot before the list is cleared, so removed slots no
                // longer affect this day.
                foreach (var info in AccessSlotsList)
                {
                    info.PropertyChanged -= SlotInfo_PropertyChanged;
                }
                AccessSlotsList.Clear();
                AccessSlotsList.Add(newDaySlotInfo);
            }

            // Attached after any clearing, so the new slot ends up with exactly one handler.
            newDaySlotInfo.PropertyChanged += SlotInfo_PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Reacts only to the two access flags; hour changes pass through without effect.
        /// </summary>
        private void SlotInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsFullDayAccess") || e.PropertyName.Equals("IsNoAccess"))
            {
                var info = (sender as DaySlotInfo);
                
                if (info.IsFullDayAccess || info.IsNoAccess)
                {
                    NewSlotLinkEnabled = false;
                    // The sender's handler is removed here with the others and re-added below, so
                    // it keeps a single subscription as the list's only slot.
                    foreach (var slot in AccessSlotsList)
                    {
                        slot.PropertyChanged -= SlotInfo_PropertyChanged;
                    }
                    AccessSlotsList.Clear();
                    AccessSlotsList.Add(info);
                    info.PropertyChanged += SlotInfo_PropertyChanged;
                }
                else
                {
                    // Both flags are now off, so the user may add time slots again.
                    NewSlotLinkEnabled = true;
                }
            }

        }
    }
}
