/*
 * WPF converter that supplies the hover background for folder tree nodes. The two brushes are
 * shared by all converter instances and created on first use.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Onboard.UI.Controls.ViewModels;

namespace Onboard.UI.Controls.Views
{
    /// <summary>
    /// Picks a node's hover background. _folderMessageHoverBrush goes to folders with a FolderMessage,
    /// _hoverBrush to all others, and non-node values get null.
    /// </summary>
    public class MouseInteractionToBackgroundBrushConverter : IValueConverter
    {
        private static SolidColorBrush _hoverBrush;
        private static SolidColorBrush _folderMessageHoverBrush;

        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            var folderVm = o as FolderTreeViewModel;

            // The brushes are built on the first Convert call and kept in static fields, so every
            // instance and every later call reuses the same two objects.
            AttemptBrushInitialization();

            if (folderVm != null)
            {
                if (!String.IsNullOrEmpty(folderVm.FolderViewModel.FolderMessage))
                {
                    return _folderMessageHoverBrush;
                }

                return _hoverBrush;
            }

            return null;
        }

        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: a binding that writes back gets NotSupportedException.
            throw new NotSupportedException();
        }

        private void AttemptBrushInitialization()
        {
            if (_hoverBrush == null)
            {
                _hoverBrush = new SolidColorBrush
                {
                    Color = (Color)ColorConverter.ConvertFromString("#E9F6FC")
                };
            }

            if (_folderMessageHoverBrush == null)
            {
                _folderMessageHoverBrush = new SolidColorBrush
                {
                    Color = (Color)ColorConverter.ConvertFromString("#FFE2F3FC")
                };
            }
        }
    }
}
