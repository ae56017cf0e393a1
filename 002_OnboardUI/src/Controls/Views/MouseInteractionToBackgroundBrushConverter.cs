using System;
using System.Windows.Data;
using System.Windows.Media;
using Onboard.UI.Controls.ViewModels;

namespace Onboard.UI.Controls.Views
{
    /// <summary>
    /// Picks a node's hover background. _blueHoverBrush goes to folders with a FolderMessage,
    /// _greenHoverBrush to all others, and non-node values get null.
    /// </summary>
    public class MouseInteractionToBackgroundBrushConverter : IValueConverter
    {
        private static SolidColorBrush _greenHoverBrush;
        private static SolidColorBrush _blueHoverBrush;

        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            var folderVm = o as FolderTreeViewModel;

            // Both brushes are built once and shared by every converter instance through the
            // static fields.
            AttemptBrushInitialization();

            if (folderVm != null)
            {
                // Expects the node's FolderViewModel to be set already.
                if (!String.IsNullOrEmpty(folderVm.FolderViewModel.FolderMessage))
                {
                    return _blueHoverBrush;
                }

                return _greenHoverBrush;
            }

            return null;
        }

        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private void AttemptBrushInitialization()
        {
            if (_greenHoverBrush == null)
            {
                _greenHoverBrush = new SolidColorBrush
                {
                    Color = (Color)ColorConverter.ConvertFromString("#E9F6FC")
                };
            }

            if (_blueHoverBrush == null)
            {
                _blueHoverBrush = new SolidColorBrush
                {
                    Color = (Color)ColorConverter.ConvertFromString("#FFE2F3FC")
                };
            }
        }
    }
}
