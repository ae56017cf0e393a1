using MeldaRix.Sync.MigrationEngine;
using MeldaRix.Sync.MigrationEngine.PermissionMigration;
using Onboard.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Unity;

namespace Onboard.UI.Views
{
    /// <summary>
    /// The source accounts and groups that MeldaRix lacks: the user names a MeldaRix account or group to use instead,
    /// and each is checked on MeldaRix.
    /// </summary>
    public partial class OldToNewAccountMapDialog : Window
    {
        private readonly CancellationToken _cancellationToken;
        private readonly SfUsersAndGroupsInfoProvider _provider;

        public OldToNewAccountMapDialog(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _provider = UnityContainerProvider.Current.UnityContainer.Resolve<TransferJobConfigViewModel>().SfUsersAndGroupsInfoProvider;
            Accounts = _provider.AccountsNotPresentOnMeldarixList.Values.ToList();
            InitializeComponent();
            DataContext = this;
        }

        public List<CurrentToNewSfAccount> Accounts { get; }

        /// <summary>
        /// An account named for a user must be a MeldaRix user; one named for a group a MeldaRix group, whose GUID is
        /// kept.
        /// </summary>
        private async void VerifyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (CurrentToNewSfAccount account in Accounts.Where(a => !string.IsNullOrWhiteSpace(a.NewAccount)))
                {
                    if (account.AccountType == AccountType.User)
                    {
                        account.IsVerfified = await _provider.GetMeldaRixUserAsync(account.NewAccount, _cancellationToken) != null;
                    }
                    else
                    {
                        SfUsersGroupInfo group = await _provider.GetMeldaRixGroupAsync(account.NewAccount, _cancellationToken);
                        account.NewAccountGuid = group?.Guid;
                        account.IsVerfified = group != null;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Close();
                return;
            }
            AccountsGrid.Items.Refresh();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
