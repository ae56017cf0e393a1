/*
 * Holds the advanced filter settings for a transfer: the IgnoreFilesModifiedOnSF flag and optional
 * lower and upper modified-date bounds. Each bound is split into a date-only DateTime and separate
 * hour and minute strings, which are bound to four drop-down lists. One InitializeData overload
 * fills the lists and selects the placeholders. The other also loads saved values and turns any
 * hour or minute of 0 into a placeholder. The int properties convert the selected strings back to
 * numbers, reading a placeholder as 0.
 */
using System;
using System.Collections.ObjectModel;

namespace Onboard.UI.ViewModels
{

    internal class AdvancedConfigViewModel
    {
        /// <summary>
        /// Placeholder entry at the head of each hour list; the int getters read it as hour 0.
        /// </summary>
        public const string PlaceholderHourText = "HH";
        public const string PlaceholderMinuteText = "MM";

        #region Properties
        public bool IgnoreFilesModifiedOnSF { get; set; }

        public bool UseUpperModifiedDate { get; set; }

        public bool UseLowerModifiedDate { get; set; }

        /// <summary>
        /// Starts at the current date and time. The InitializeData overload with arguments replaces
        /// it with a date-only value, and the time is kept in the hour and minute strings.
        /// </summary>
        public DateTime LowerModifiedDate { get; set; } = DateTime.Now;

        public DateTime UpperModifiedDate { get; set; } = DateTime.Now;

        /// <summary>
        /// The H in HH:MM in 24hr format
        /// </summary>
        public string SelectedUpperDateHour { get; set; }

        /// <summary>
        /// The MM in HH:MM in 24hr format
        /// </summary>
        public string SelectedUpperDateMinute { get; set; }

        /// <summary>
        /// The H in HH:MM in 24hr format
        /// </summary>
        public string SelectedLowerDateHour { get; set; }

        /// <summary>
        /// The MM in HH:MM in 24hr format
        /// </summary>
        public string SelectedLowerDateMinute { get; set; }

        /// <summary>
        /// The hour part of the upper modified date
        /// </summary>
        public int UpperDateHour
        {
            get
            {
                // A selection must already be set, for example by InitializeData. Any text other
                // than the placeholder goes through Int32.Parse, so "14" gives 14, while a null or
                // non-numeric value throws.
                return (SelectedUpperDateHour == PlaceholderHourText) ? 0 : Int32.Parse(SelectedUpperDateHour);
            }
        }

        /// <summary>
        /// The minute part of the upper modified date
        /// </summary>
        public int UpperDateMinute
        {
            get
            {
                return (SelectedUpperDateMinute == PlaceholderMinuteText) ? 0 : Int32.Parse(SelectedUpperDateMinute);
            }
        }

        /// <summary>
        /// The hour part of the lower modified date
        /// </summary>
        public int LowerDateHour
        {
            get
            {
                return (SelectedLowerDateHour == PlaceholderHourText) ? 0 : Int32.Parse(SelectedLowerDateHour);
            }
        }
        /// <summary>
        /// The minute part of the lower modified date
        /// </summary>
        public int LowerDateMinute
        {
            get
            {
                return (SelectedLowerDateMinute == PlaceholderMinuteText) ? 0 : Int32.Parse(SelectedLowerDateMinute);
            }
        }
        #endregion
        #region Observable Collections
        public ObservableCollection<string> LowerDateHourValues { get; private set; } = new ObservableCollection<string>();
        public ObservableCollection<string> LowerDateMinuteValues { get; private set; } = new ObservableCollection<string>();
        public ObservableCollection<string> UpperDateHourValues { get; private set; } = new ObservableCollection<string>();
        public ObservableCollection<string> UpperDateMinuteValues { get; private set; } = new ObservableCollection<string>();


        #endregion
        #region Data Initializations
        /// <summary>
        /// Each call appends the placeholder and the values 0 to 23 and 0 to 59 without clearing
        /// the lists first. One call gives 25 hour entries and 61 minute entries per list.
        /// </summary>
        public void InitializeData()
        {
            LowerDateHourValues.Add(PlaceholderHourText);
            LowerDateMinuteValues.Add(PlaceholderMinuteText);
            UpperDateHourValues.Add(PlaceholderHourText);
            UpperDateMinuteValues.Add(PlaceholderMinuteText);
            for (int i = 0; i < 24; i++)
            {
                LowerDateHourValues.Add(i.ToString());
                UpperDateHourValues.Add(i.ToString());
            }
            for (int i = 0; i < 60; i++)
            {
                LowerDateMinuteValues.Add(i.ToString());
                UpperDateMinuteValues.Add(i.ToString());
            }
            // Selections start at the placeholders, which the int getters read as 0:00.
            SelectedUpperDateHour = PlaceholderHourText;
            SelectedUpperDateMinute = PlaceholderMinuteText;
            SelectedLowerDateHour = PlaceholderHourText;
            SelectedLowerDateMinute = PlaceholderMinuteText;
        }
        public void InitializeData(bool ignoreFilesModifiedOnSF, bool useUpperModifiedDate, DateTime upperModifiedDate,
            bool useLowerModifiedDate, DateTime lowerModifiedDate)
        {
            LowerDateHourValues.Add(PlaceholderHourText);
            LowerDateMinuteValues.Add(PlaceholderMinuteText);
            UpperDateHourValues.Add(PlaceholderHourText);
            UpperDateMinuteValues.Add(PlaceholderMinuteText);


            for (int i = 0; i < 24; i++)
            {
                LowerDateHourValues.Add(i.ToString());
                UpperDateHourValues.Add(i.ToString());
            }
            for (int i = 0; i < 60; i++)
            {
                LowerDateMinuteValues.Add(i.ToString());
                UpperDateMinuteValues.Add(i.ToString());
            }

            IgnoreFilesModifiedOnSF = ignoreFilesModifiedOnSF;
            UseLowerModifiedDate = useLowerModifiedDate;
            UseUpperModifiedDate = useUpperModifiedDate;
            // An hour or minute of 0 is shown as the placeholder, which reads back as 0, so the
            // round trip holds. For example, 14:05 gives "14" and "5", which match the unpadded
            // list entries made by i.ToString().
            SelectedUpperDateHour = (upperModifiedDate.Hour == 0) ? PlaceholderHourText : upperModifiedDate.Hour.ToString() ;
            SelectedUpperDateMinute = (upperModifiedDate.Minute == 0) ? PlaceholderMinuteText : upperModifiedDate.Minute.ToString();
            SelectedLowerDateHour = (lowerModifiedDate.Hour == 0) ? PlaceholderHourText : lowerModifiedDate.Hour.ToString();
            SelectedLowerDateMinute = (lowerModifiedDate.Minute == 0) ? PlaceholderMinuteText : lowerModifiedDate.Minute.ToString();

            // This runs after the time parts are read. An unset default date, whose time is 00:00,
            // therefore still gives placeholders, and only its date becomes today.
            if (upperModifiedDate == default(DateTime))
            {
                upperModifiedDate = DateTime.Now;
            }
            if (lowerModifiedDate == default(DateTime))
            {
                lowerModifiedDate = DateTime.Now;
            }
            // Only year, month and day are kept, so both stored bounds fall at midnight.
            LowerModifiedDate = new DateTime(lowerModifiedDate.Year, lowerModifiedDate.Month, lowerModifiedDate.Day);
            UpperModifiedDate = new DateTime(upperModifiedDate.Year, upperModifiedDate.Month, upperModifiedDate.Day);
            
        }
        #endregion
    }
}
