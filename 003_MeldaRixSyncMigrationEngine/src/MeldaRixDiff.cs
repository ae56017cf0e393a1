using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Sync.MigrationEngine.Extensions;
using MeldaRix.Sync.MigrationEngine.Source;
using System.Collections.Concurrent;


namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// A source file with no counterpart in MeldaRix, to be created under MeldaRixParent.
    /// </summary>
    public class NewFileDifference : IFileFolderDifference
    {
        public ISourceFile SourceFile { get; set; }
        public ISourceFolder SourceParent { get; set; }
        public Folder MeldaRixParent { get; set; }
    }
    /// <summary>
    /// A source folder missing in MeldaRix, to be created under MeldaRixParent.
    /// </summary>
    public class NewFolderDifference : IFileFolderDifference
    {
        public ISourceFolder SourceFolder { get; set; }
        public Folder MeldaRixParent { get; set; }
    }
    /// <summary>
    /// A source folder that is already matched to the MeldaRix folder in MeldaRixFolder.
    /// </summary>
    public class ExistingFolderDifference : IFileFolderDifference
    {
        public ISourceFolder SourceFolder { get; set; }
        public ISourceFolder SourceParent { get; set; }
        public Folder MeldaRixFolder { get; set; }
    }
}
