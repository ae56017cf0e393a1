namespace Onboard.Utils
{
    /// <summary>
    /// Values shared by the whole program for the current run.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// True when the Task Scheduler started the program and no other copy was running.
        /// </summary>
        public static bool IsAppAutoStarted { get; set; }

        public static string UpgradeUrl { get; set; }

        public static string MeldaRixBaseUrl { get; set; }

        public static string LogsUploadSharedFolderId { get; set; }

        /// <summary>
        /// Dev-testing mode is on when the registry value "devtesting" is 1 or true.
        /// </summary>
        public static bool IsDevTestingMode()
        {
            string value;
            RegistryHelper.GetValue("devtesting", out value);
            bool isOn;
            return value == "1" || (bool.TryParse(value, out isOn) && isOn);
        }
    }
}
