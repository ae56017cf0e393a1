/*
 * Holds a source folder's owner, other users and groups with their permissions, plus the
 * destination folder URI. The existence flags are computed from the destination identifiers rather
 * than stored.
 */
using MeldaRix.Sync.MigrationEngine.Source;
using System;
using System.Collections.Generic;

namespace MeldaRix.Sync.MigrationEngine.PermissionMigration
{
	public class FolderUserInfo
	{
		public string SourceId { get; set; }
		public string EmailId { get; set; }
        /// <summary>
        /// True exactly when a destination user URI has been set.
        /// </summary>
        public bool AccountExistsOnSF { get { return MeldaRixUserUri != null; } }
        public Uri MeldaRixUserUri { get; set; }
		public PermissionType Permission { get; set; }
	}

	public class FolderGroupInfo
	{
		public string SourceId { get; set; }
        /// <summary>
        /// Depends only on SfGroupId; GroupGuid and SfGroupUrl do not affect it.
        /// </summary>
        public bool GroupExistsOnSF { get { return !string.IsNullOrEmpty(SfGroupId); } }
        public string GroupGuid { get; set; }
        public string SfGroupId { get; set; }
        public Uri SfGroupUrl { get; set; }
        public PermissionType Permission { get; set; }
	}

	public class FolderPermissionInfo
	{
		public ISourceFolder SourceFolder { get; set; }
		public FolderUserInfo OwnerInfo { get; set; }
		public List<FolderUserInfo> OtherUsers { get; set; }
		public List<FolderGroupInfo> Groups { get; set; }
		public Uri MeldaRixFolderUri { get; set; }
		public bool NewlyCreatedFolder { get; set; }
		/// <summary>
		/// Both lists start empty, so they are null only if a caller assigns null.
		/// </summary>
		public FolderPermissionInfo()
		{
			OtherUsers = new List<FolderUserInfo>();
			Groups = new List<FolderGroupInfo>();
		}
	}
}
