namespace MeldaRix.Sync.MigrationEngine
{
    /// <summary>
    /// Settings of the running program, read from App.config at start-up. An uploader setting left at 0 lets the
    /// uploader use its own default.
    /// </summary>
    public static class Config
    {
        public static bool VerboseLogging { get; set; }
        public static string UpgradeUrl { get; set; }
        public static int JobIntervalInMs { get; set; } = 60 * 1000;
        public static int RecurringJobDelayInMs { get; set; } = 10 * 60 * 1000;
        public static int HttpTimeoutMS { get; set; }
        public static int NumUploaderThreads { get; set; }
        public static int InitialUploaderPartSizeBytes { get; set; }
        public static int MaxUploaderPartSizeBytes { get; set; }
        public static bool UseWebView2 { get; set; }

        /// <summary>
        /// Test mode: sign in to the account that SubDomain, AppControlPlane and Username name.
        /// </summary>
        public static bool UseConfig { get; set; }
        public static string SubDomain { get; set; }
        public static string AppControlPlane { get; set; }
        public static string Username { get; set; }
        public static bool FoldersOnly { get; set; }
    }
}
