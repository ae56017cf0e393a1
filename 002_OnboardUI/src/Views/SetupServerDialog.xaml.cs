/*
 * Lets the user choose a server environment with radio buttons. On Loaded it checks the button for
 * the last stored environment. Checking a button raises RadioButton_Checked, which sets
 * _selectedEnvironment from the button's Tag. The button click applies that environment, writes it
 * to the registry, and clears stored credentials when it differs from the earlier choice.
 */
using System.Windows;
using System.Windows.Controls;
using Onboard.UI.Helpers;

namespace Onboard.UI.Views
{
    public partial class SetupServerDialog : Window
    {
        private Environment _selectedEnvironment;
        private Environment? _lastSelectedEnv;
        
        public SetupServerDialog()
        {
            Loaded += SetupServerDialog_Loaded;
            InitializeComponent();
        }

        private void SetupServerDialog_Loaded(object sender, RoutedEventArgs e)
        {
            SelectLastSelectedEnv();
        }

        private void SelectLastSelectedEnv()
        {
            // Kept for Button_Click, which compares against it to decide whether credentials must
            // be cleared.
            _lastSelectedEnv = EnvironmentManager.GetLastSelectedEnv();
            if (!_lastSelectedEnv.HasValue)
            {
                // When no environment has been stored, Test is preselected.
                TestRadioButton.IsChecked = true;
                return;
            }

            switch (_lastSelectedEnv)
            {
                case Environment.Live:
                    LiveRadioButton.IsChecked = true;
                    break;
                case Environment.Test:
                    TestRadioButton.IsChecked = true;
                    break;
                case Environment.Stage:
                    StageRadioButton.IsChecked = true;
                    break;
                // Any other stored value falls back to Live.
                default:
                    LiveRadioButton.IsChecked = true;
                    break;
            }
        }

        
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            string tag = (sender as RadioButton).Tag as string;
            // A button with no string Tag counts as Test.
            if (tag == null)
            {
                _selectedEnvironment = Environment.Test;
            }
            else
            {
                _selectedEnvironment = EnvironmentManager.GetEnvironmentFromString(tag);
            }
        }

        private void SetupEnvironment()
        {
            EnvironmentManager.SetEnvironment(_selectedEnvironment);
            // Saved as the enum name, the value GetLastSelectedEnv reads back the next time the
            // dialog loads.
            Onboard.Utils.RegistryHelper.SetValue(RegistryNames.LAST_SELECTED_ENV, _selectedEnvironment.ToString());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            SetupEnvironment();
            
            // Credentials are cleared only when an earlier choice existed and has changed; a
            // first-time selection keeps them.
            if (_lastSelectedEnv.HasValue && _selectedEnvironment != _lastSelectedEnv.GetValueOrDefault())
            {
                UI.Services.UploadService.Uploader.DumpCredentials();
            }

            Close();
        }
    }
}
