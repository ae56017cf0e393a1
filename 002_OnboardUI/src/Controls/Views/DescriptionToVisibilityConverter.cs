/*
 * Binding converter that shows an element only when its bound description string is non-empty.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Onboard.UI.Controls.Views
{
    public class DescriptionToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null or a non-string value gives null rather than a Visibility. An empty string gives
        /// Hidden, which keeps the element's layout space, unlike Collapsed.
        /// </summary>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (!(o is string))
            {
                return null;
            }

            return string.IsNullOrEmpty((string)o) ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Visible maps to true and Hidden to false. Any other value, including Collapsed, gives
        /// null.
        /// </summary>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            if (object.Equals(o, Visibility.Visible))
            {
                return true;
            }

            if (object.Equals(o, Visibility.Hidden))
            {
                return false;
            }

            return null;
        }
    }
}
