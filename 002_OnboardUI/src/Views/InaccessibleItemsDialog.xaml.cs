/*
 * Read-only dialog that shows a TransferDetail's unreadable folders and files as one sorted list,
 * taken once when the dialog opens.
 */
using MeldaRix.Sync.MigrationEngine;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Onboard.UI.Views
{
    /// <summary>
    /// Lists the source folders and files the analysis could not read.
    /// </summary>
    public partial class InaccessibleItemsDialog : Window
    {
        public InaccessibleItemsDialog(TransferDetail transferDetail)
        {
            // Folders and files are mixed together and sorted as plain strings with the default
            // comparer.
            Items = transferDetail.FoldersNotAccessible.Concat(transferDetail.FilesNotAccessible).OrderBy(item => item).ToList();
            InitializeComponent();
            DataContext = this;
        }

        public List<string> Items { get; }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
