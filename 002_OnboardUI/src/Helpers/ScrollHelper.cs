/*
 * Defines an attached AutoScroll property that scrolls a ScrollViewer to its bottom when the value
 * changes to true. The callback runs only on a change, so setting true again does nothing until it
 * has gone back to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Onboard.UI.Helpers
{
    public class ScrollHelper
    {
        public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(ScrollHelper), new PropertyMetadata(false, AutoScrollPropertyChanged));

        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }

        private static void AutoScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = d as ScrollViewer;
            // Targets that are not a ScrollViewer, and changes to false, are ignored.
            if (scrollViewer != null && (bool)e.NewValue)
            {
                scrollViewer.ScrollToBottom();
            }
        }
    }
}
