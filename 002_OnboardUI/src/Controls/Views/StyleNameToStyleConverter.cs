/*
 * Turns a style name into the application-wide resource with that key, for one-way WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Onboard.UI.Controls.Views
{
    /// <summary>
    /// The application style a ButtonInfo.StyleText names.
    /// </summary>
    public class StyleNameToStyleConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // A value that is not a string gives null, and so does a name with no matching
            // resource, since TryFindResource returns null where FindResource would throw.
            return o is string ? Application.Current.TryFindResource(o) : null;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
