/*
 * Lets the user edit a modified-date range and an ignore flag in a window whose DataContext is an
 * AdvancedConfigViewModel. Each constructor creates and seeds that view model, binds it, and only
 * then calls InitializeComponent. Pressing OK copies the edited values from the view model into
 * this window's own public properties and sets UseData to true. After the window closes, the
 * caller reads UseData to learn whether those properties hold confirmed values.
 */
using Onboard.UI.ViewModels;
using System;
using System.Windows;

namespace Onboard.UI.Views
{
    /// <summary>
    /// Interaction logic for AdvancedConfigDialog.xaml
    /// </summary>
    public partial class AdvancedConfigDialog : Window
    {
        /// <summary>
        /// The constructor arguments go only to the view model, so these result properties keep
        /// their defaults until OkButton_Click copies values back.
        /// </summary>
        public bool IgnoreFilesModifiedOnSF { get; set; }
        public bool UseUpperModifiedDate { get; set; }
        public bool UseLowerModifiedDate { get; set; }
        /// <summary>
        /// Ignore sets this to false. OK sets it to true. Closing the window any other way leaves
        /// it unchanged, which is false on a new dialog.
        /// </summary>
        public bool UseData { get; set; }

        /// <summary>
        /// Each date is written only when its matching Use flag is true at OK; otherwise it keeps
        /// its earlier value.
        /// </summary>
        public DateTime LowerModifiedDate { get; set; }
        public DateTime UpperModifiedDate { get; set; }

        private AdvancedConfigViewModel advancedConfigViewModel;

        public AdvancedConfigDialog()
        {
            advancedConfigViewModel = new AdvancedConfigViewModel();

            advancedConfigViewModel.InitializeData();

            this.DataContext = advancedConfigViewModel;            

            InitializeComponent();
        }

        public AdvancedConfigDialog(bool ignoreFilesModifiedOnSF, bool useUpperModifiedDate, System.DateTime upperModifiedDate, bool useLowerModifiedDate, System.DateTime lowerModifiedDate)
        {
            advancedConfigViewModel = new AdvancedConfigViewModel();

            advancedConfigViewModel.InitializeData(ignoreFilesModifiedOnSF, useUpperModifiedDate, upperModifiedDate, useLowerModifiedDate, lowerModifiedDate);

            this.DataContext = advancedConfigViewModel;

            InitializeComponent();
        }

        private void IgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            UseData = false;
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            UseData = true;
            UpdateValues();
            Close();
        }

        /// <summary>
        /// Each date is rebuilt from the view model's calendar day plus its separate hour and
        /// minute fields, with seconds set to zero. For example, a picked day with UpperDateHour 14
        /// and UpperDateMinute 30 becomes that day at 14:30:00. DateTime throws if the hour is
        /// outside 0–23 or the minute is outside 0–59.
        /// </summary>
        private void UpdateValues()
        {
            IgnoreFilesModifiedOnSF = advancedConfigViewModel.IgnoreFilesModifiedOnSF;
            UseUpperModifiedDate = advancedConfigViewModel.UseUpperModifiedDate;
            UseLowerModifiedDate = advancedConfigViewModel.UseLowerModifiedDate; 
            
            if(UseUpperModifiedDate)
            {
                DateTime date = advancedConfigViewModel.UpperModifiedDate;
                UpperModifiedDate = new DateTime(date.Year, date.Month, date.Day, advancedConfigViewModel.UpperDateHour, advancedConfigViewModel.UpperDateMinute, 0);
            }

            if (UseLowerModifiedDate)
            {
                DateTime date = advancedConfigViewModel.LowerModifiedDate;
                LowerModifiedDate = new DateTime(date.Year, date.Month, date.Day, advancedConfigViewModel.LowerDateHour, advancedConfigViewModel.LowerDateMinute, 0);
            }
        }
    }
}
