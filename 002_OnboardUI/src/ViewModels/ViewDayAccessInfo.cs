/*
 * Holds a weekday and its access text for display; its setters never call OnPropertyChanged, so
 * changing them raises no notification.
 */
using System;
using System.ComponentModel;

namespace Onboard.UI.ViewModels
{
    public class ViewDayAccessInfo : INotifyPropertyChanged
    {
        public DayOfWeek Day { get; set; }

        public string AccessText { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
