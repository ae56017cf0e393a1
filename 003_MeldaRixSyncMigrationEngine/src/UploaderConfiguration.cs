namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// Uploader settings; a value that is missing or below 1 leaves MeldaRixUploader's default.
    /// </summary>
    public class UploaderConfiguration
    {
        public int? NumberOfThreads { get; set; }
        public int? InitialPartSizeBytes { get; set; }
        public int? MaxPartSizeBytes { get; set; }
        public int? HttpTimeoutMS { get; set; }
    }
}
