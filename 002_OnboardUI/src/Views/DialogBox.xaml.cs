/*
 * A message window that binds to itself and shows a title, content, dialog type and one or two
 * buttons. It reports the choice through DialogResult: the left button gives true, the right
 * button gives false, and the close icon gives DefaultResult.
 */
using System.Windows;
using System.Windows.Input;

namespace Onboard.UI.Views
{
    /// <summary>
    /// Interaction logic for DialogBox.xaml
    /// </summary>
    public partial class DialogBox : Window
    {
        public string DialogTitle { get; set; }
        public string DialogContent { get; set; }
        public DialogType DialogType { get; set; }
        public string LeftButtonText { get; set; }
        public bool RightButtonVisible { get; set; }
        public string RightButtonText { get; set; }
        public bool? DefaultResult { get; set; }

        /// <summary>
        /// With only the required arguments you get a single OK button, no right button, and a
        /// close icon that counts as true.
        /// </summary>
        public DialogBox(DialogType dialogType, string dialogTitle, string dialogContent, string lButtonText = "OK", bool rButtonVisible = false, string rButtonText = null, bool? defaultResult = true)
        {
            InitializeComponent();
            DataContext = this;

            this.DialogTitle = dialogTitle;
            this.DialogContent = dialogContent;
            this.DialogType = dialogType;
            this.LeftButtonText = lButtonText;
            this.RightButtonVisible = rButtonVisible;
            this.RightButtonText = rButtonText;
            this.DefaultResult = defaultResult;
        }

        private void CloseDialogIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // DefaultResult may be null, and then the ShowDialog caller receives null. In WPF,
            // setting DialogResult throws unless the window was opened with ShowDialog.
            DialogResult = DefaultResult;
            this.Close();
        }

        private void Left_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void Right_Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
