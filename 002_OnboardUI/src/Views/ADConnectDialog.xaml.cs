/*
 * Modal window that connects the app to Active Directory, either as the signed-in Windows user or
 * with a typed domain, user name and password. On load it lists the forest's domains by NetBIOS
 * name on a background thread. If that works, the domains fill a combo box. If it fails, the user
 * types a domain instead. Login resolves the shared ActiveDirectoryWrapper and
 * TransferJobConfigViewModel from the Unity container, connects, stores the credentials on the
 * view model and closes. Cancel resets the wrapper's connection. The window binds to itself, so
 * every property setter raises PropertyChanged to refresh the XAML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Onboard.UI.Resources;
using Onboard.UI.ThirdPartySources.DiskFileSystem.ActiveDirectory;
using Onboard.UI.ViewModels;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine;
using Unity;

namespace Onboard.UI.Views
{
    public partial class ADConnectDialog : Window, INotifyPropertyChanged
    {
        private bool _isBusy;
        private bool _anyOtherUserOptionSelected;
        private bool _currentUserOptionSelected = true;
        /// <summary>
        /// Set only by the load handler. It is true when the domain listing succeeded, and it also
        /// decides whether the login reads the domain from the combo box or from the text box.
        /// </summary>
        private bool _currentUserADUser = false;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        public bool AnyOtherUserOptionSelected
        {
            get => _anyOtherUserOptionSelected;
            set
            {
                _anyOtherUserOptionSelected = value;
                OnPropertyChanged();
            }
        }

        public bool CurrentUserOptionSelected
        {
            get => _currentUserOptionSelected;
            set
            {
                _currentUserOptionSelected = value;
                OnPropertyChanged();
            }
        }

        public bool CurrentUserADUser
        {
            get => _currentUserADUser;
            set
            {
                _currentUserADUser = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> DomainsList { get; } = new ObservableCollection<string>();

        public ADConnectDialog()
        {
            // The handler is attached before InitializeComponent, so it is in place before the
            // window can load.
            Loaded += ADConnectDialog_Loaded;
            InitializeComponent();
            // XAML bindings to IsBusy, the option flags and DomainsList resolve against the dialog
            // itself.
            DataContext = this;
        }


        /// <summary>
        /// Any exception inside Task.Run, whether from Forest.GetCurrentForest or from an LDAP
        /// query in GetDomainNetBiosName, surfaces at the await and lands in the catch. So one bad
        /// domain marks the whole listing as failed.
        /// </summary>
        private async void ADConnectDialog_Loaded(object sender, RoutedEventArgs e)
        {
            IsBusy = true;
            // This list is filled on the worker thread. It is copied into the bound
            // ObservableCollection only after the await, back on the UI thread, because WPF
            // requires bound collections to be changed on the dispatcher thread.
            var domainsList = new List<string>();
            try
            {
                await Task.Run(() =>
                {
                    using (var forest = Forest.GetCurrentForest())
                    {
                        foreach (Domain domain in forest.Domains)
                        {
                            domainsList.Add(GetDomainNetBiosName(domain.Name));
                            domain.Dispose();
                        }
                    }
                });
                CurrentUserADUser = true;
            }
            catch (Exception exc)
            {
                await Logger.WriteAppLog("Could not get list of domains. Exception: " + exc);
                CurrentUserADUser = false;
            }

            IsBusy = false;
            // On success the user sees the domain list with the current-user option preselected.
            // On failure there is no list, so the other-user option is selected and focus moves to
            // the domain text box.
            if (CurrentUserADUser)
            {
                domainsList.ForEach(DomainsList.Add);
                AnyOtherUserOptionSelected = false;
                CurrentUserOptionSelected = true;
            }
            else
            {
                AnyOtherUserOptionSelected = true;
                CurrentUserOptionSelected = false;
                Keyboard.Focus(DomainTextBox);
            }
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Clears any connection already made on the container's shared wrapper before closing.
            UnityContainerProvider.Current.UnityContainer.Resolve<ActiveDirectoryWrapper>().ResetADConnection();
            Close();
        }

        /// <summary>
        /// The dialog closes only when LoginToActiveDirectory returns true. A false result means a
        /// validation message is already shown. An exception is logged and replaced by the generic
        /// login error, and the dialog stays open in both cases.
        /// </summary>
        private async void LoginButtonClick(object sender, RoutedEventArgs e)
        {
            IsBusy = true;
            var success = false;

            try
            {
                success = await LoginToActiveDirectory();
            }
            catch (Exception exception)
            {
                await Logger.WriteAppLog("Could not login to AD. Error: ", exception);
                ShowError(AppResources.LoginToADError);
            }

            IsBusy = false;
            if (success)
            {
                Close();
            }
        }

        private async Task<bool> LoginToActiveDirectory()
        {
            Logger.WriteAppLog($"[LoginToActiveDirectory] CurrentUser = {_currentUserOptionSelected}").Forget();
            var activeDirectoryWrapper = UnityContainerProvider.Current.UnityContainer
                .Resolve<ActiveDirectoryWrapper>();
            var configVm = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>();
            // The current-user path connects with the process's own identity and stores an empty
            // credentials object. No fields are read or checked.
            if (_currentUserOptionSelected)
            {
                await activeDirectoryWrapper.ConnectToADAsync();
                configVm.AdCredentials = new Models.AdCredentialsObject();
                return true;
            }

            var password = PasswordField.Password;
            var userName = UsernameTextBox.Text;
            var domain = CurrentUserADUser ? DomainComboBox.SelectedItem as string : DomainTextBox.Text;
            var errorMessage = string.Empty;
            // The checks run in order domain, user name, password, and only the first failure is
            // shown. For example, an empty domain and an empty password show just the domain
            // message.
            if (string.IsNullOrWhiteSpace(domain))
            {
                errorMessage = AppResources.EnterValidDomainNameError;
            }
            else if (string.IsNullOrWhiteSpace(userName))
            {
                errorMessage = AppResources.EnterValidUserNameError;
            }
            else if (string.IsNullOrWhiteSpace(password))
            {
                errorMessage = AppResources.EnterPasswordError;
            }

            if (errorMessage != string.Empty)
            {
                ShowError(errorMessage);
                return false;
            }

            // The plain password is copied one character at a time into a SecureString for
            // ConnectToADAsync.
            var securePassword = new System.Security.SecureString();
            foreach (var passwordChar in password)
            {
                securePassword.AppendChar(passwordChar);
            }

            await activeDirectoryWrapper.ConnectToADAsync(domain, userName, securePassword);
            // Reached only if ConnectToADAsync did not throw, so the view model only gets
            // credentials that connected.
            configVm.AdCredentials = new Models.AdCredentialsObject(domain, userName, password);
            Logger.WriteAppLog("[LoginToActiveDirectory] Login done. Domain: {0}", domain).Forget();
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters can call this
        /// without arguments.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ShowError(string errorMessage)
        {
            ErrorTextBlock.Text = errorMessage;
            ErrorTextBlock.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Retrieves the NetBIOS name for the domain that matches
        /// the specified DNS domain name.
        /// </summary>
        /// <param name="dnsDomainName"></param> DNS name for the domain.
        /// <returns name="netBIOSName"></returns> NetBIOS name for the domain.  Returns
        /// an empty string if no domain in the specified forest matches the DNS name.
        private string GetDomainNetBiosName(string dnsDomainName)
        {
            // Create a string to hold the NetBIOS name.
            var netBIOSName = string.Empty;

            // Retrieve the configurationNamingContext attribute
            // from the RootDSE object.
            var rootDSE = new DirectoryEntry(@"LDAP://RootDSE");
            // Index 0 is read without a check. If the attribute is missing, the exception goes to
            // the load handler's catch.
            var configurationNC = rootDSE.Properties["configurationNamingContext"][0].ToString();

            // Use configurationNC to search the
            // partitions container for the matching domain.
            // Example path: LDAP://cn=Partitions,cn=Configuration,dc=contsoso,dc=com
            var directorySearcher = new DirectorySearcher(
                new DirectoryEntry("LDAP://cn=Partitions," + configurationNC))
            {
                SearchScope = SearchScope.OneLevel,
                PropertiesToLoad = {"netbiosname"},
                Filter = $"(&(objectcategory=Crossref)(dnsRoot={EscapeLdapFilterValue(dnsDomainName)})(netBIOSName=*))"
            };
            var result = directorySearcher.FindOne();
            if (result != null)
            {
                netBIOSName = result.Properties["netbiosname"][0].ToString();
            }

            return netBIOSName;
        }

        /// <summary>
        /// Replaces backslash, asterisk, parentheses and NUL with their backslash-hex forms so a
        /// domain name cannot change the filter's structure. For example, "a*b" becomes "a\2ab". A
        /// null or empty value is returned unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var builder = new StringBuilder();
            foreach (var character in value)
            {
                switch (character)
                {
                    case '\\': builder.Append(@"\5c"); break;
                    case '*': builder.Append(@"\2a"); break;
                    case '(': builder.Append(@"\28"); break;
                    case ')': builder.Append(@"\29"); break;
                    case '\0': builder.Append(@"\00"); break;
                    default: builder.Append(character); break;
                }
            }

            return builder.ToString();
        }
    }
}
