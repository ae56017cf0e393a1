namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    /// <summary>
    /// Result codes for file access
    /// </summary>
    public enum FileReadAccess
    {
        /// <summary>
        /// Readable is zero, so it is the default value.
        /// </summary>
        Readable = 0,
        NoReadPermission = 1,
        BeingUsedByAnotherProcesss = 2, // fileLocked
        FileNotFound = 3,

        /// <summary>
        /// Kept apart from the specific codes as the general catch-all failure.
        /// </summary>
        Inaccessible = 100
    }
}
