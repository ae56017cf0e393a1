/*
 * Edits TransferDetail.FileTypesToIgnoreForTransfer in place. It lists every file type the
 * analysis found plus any type already excluded, sorted, each ticked when it is already excluded.
 * Save replaces the set with the ticked types; Cancel closes and leaves the set as it was.
 */
using MeldaRix.Sync.MigrationEngine;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Onboard.UI.Views
{
    /// <summary>
    /// Lets the user choose which of the file types the analysis found are left out of the transfer.
    /// </summary>
    public partial class FileTypesExclusionDialog : Window
    {
        private readonly TransferDetail _transferDetail;

        public FileTypesExclusionDialog(TransferDetail transferDetail)
        {
            _transferDetail = transferDetail;
            // Union keeps a type that is in both lists only once, and still shows an excluded type
            // that the analysis no longer found, so it can be unticked.
            FileTypes = transferDetail.FileTypes.Union(transferDetail.FileTypesToIgnoreForTransfer)
                .OrderBy(extension => extension)
                .Select(extension => new FileTypeOption { Extension = extension, IsExcluded = transferDetail.FileTypesToIgnoreForTransfer.Contains(extension) })
                .ToList();
            InitializeComponent();
            DataContext = this;
        }

        public List<FileTypeOption> FileTypes { get; }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Clear and then UnionWith, rather than a new set, keep the same set object that the
            // TransferDetail holds.
            _transferDetail.FileTypesToIgnoreForTransfer.Clear();
            _transferDetail.FileTypesToIgnoreForTransfer.UnionWith(FileTypes.Where(option => option.IsExcluded).Select(option => option.Extension));
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public class FileTypeOption
        {
            public string Extension { get; set; }
            public bool IsExcluded { get; set; }
        }
    }
}
