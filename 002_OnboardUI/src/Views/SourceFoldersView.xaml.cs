/*
 * Lists the given source folders in a bindable collection and lets the user remove entries;
 * removals change only this window's collection, not the sequence passed in.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Onboard.UI.Lib.Commands;
using MeldaRix.Sync.MigrationEngine.Source;

namespace Onboard.UI.Views
{
    public partial class SourceFoldersView : Window
    {
        public ObservableCollection<ISourceFolder> FoldersList { get; set; }
        public bool ShowRemoveButton { get; set; }
        public ICommand RemoveSourceFolderCommand { get; set; }
        
        public SourceFoldersView(IEnumerable<ISourceFolder> sourceFoldersList)
        {
            RemoveSourceFolderCommand = new DelegateCommand(RemoveSourceFolderCommandHandler);

            FoldersList = new ObservableCollection<ISourceFolder>(sourceFoldersList);
            InitializeComponent();
            // Binding to the window itself lets XAML reach FoldersList, ShowRemoveButton and the
            // remove command.
            DataContext = this;
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void RemoveSourceFolderCommandHandler(object obj)
        {
            // A parameter that is not an ISourceFolder becomes null, and Remove then finds nothing
            // unless the list holds null.
            var sourceFolder = obj as ISourceFolder;
            FoldersList.Remove(sourceFolder);
        }
    }
}
