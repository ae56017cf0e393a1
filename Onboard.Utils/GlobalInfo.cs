using System;
using System.IO;

namespace Onboard.Utils
{
    /// <summary>
    /// Folders where the program keeps its data.
    /// </summary>
    public static class GlobalInfo
    {
        private static readonly string MeldaRixFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MeldaRix");

        /// <summary>
        /// %LOCALAPPDATA%\MeldaRix\MeldaRix Migration Tool, created on first use.
        /// </summary>
        public static string ApplicationDataFolder
        {
            get { return Directory.CreateDirectory(Path.Combine(MeldaRixFolder, "MeldaRix Migration Tool")).FullName; }
        }

        /// <summary>
        /// Files left here (by an upgrade) are copied into the app data folder at the next start.
        /// </summary>
        public static string BackupApplicationDataFolder
        {
            get { return Path.Combine(MeldaRixFolder, "MeldaRix Migration Tool Backup"); }
        }

        public static string AppLogsFolder
        {
            get { return Directory.CreateDirectory(Path.Combine(ApplicationDataFolder, "Logs")).FullName; }
        }

        public static string PermissionMigrationCsvDataFolderPath
        {
            get { return Path.Combine(ApplicationDataFolder, "PermissionMigrationCsvData"); }
        }
    }
}
