namespace MeldaRix.Sync.MigrationEngine.Source
{
    /// <summary>
    /// Members shared by files and folders on the source.
    /// </summary>
    public interface ISourceItem
    {
        /// <summary>
        /// Name of the file.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Name to be displayed in the access control UI
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Full path of the file.
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// Creator of the item.
        /// </summary>
        string Creator { get; }

        /// <summary>
        /// Parent of this item. Returns null for root.
        /// </summary>
        ISourceFolder Parent { get; }
    }
}
