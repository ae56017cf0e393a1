/*
 * Holds the settings for one sync run as plain settable properties: source folders, a root Uri,
 * feature flags, and two modified-date bounds that each have a matching flag.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Sync.MigrationEngine.Source;

namespace MeldaRix.Sync.MigrationEngine
{
    public class SyncConfig
    {
        /// <summary>
        /// The constructor assigns nothing, so this stays null until set, as does MeldaRixRoot.
        /// </summary>
        public IEnumerable<ISourceFolder> SourceFolderList { get; set; }
        public Uri MeldaRixRoot { get; set; }
        public bool CreateSourceFolderOnSF { get; set; }
        public bool MigrateMetadata { get; set; }
        public bool IgnoreFilesModifiedOnSF { get; set; }
        public bool UseUpperModifiedDate { get; set; }
        public bool UseLowerModifiedDate { get; set; }
        /// <summary>
        /// Both date bounds default to DateTime.MinValue, and every flag defaults to false.
        /// </summary>
        public DateTime LowerModifiedDate { get; set; }
        public DateTime UpperModifiedDate { get; set; }

        /// <summary>
        /// Configuration required to sync source folders and SF
        /// </summary>
        public SyncConfig()
        {
        
        }
    }
    }
