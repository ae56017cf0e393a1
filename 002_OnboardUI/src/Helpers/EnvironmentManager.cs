/*
 * Records the chosen deployment environment and applies it to global settings. SetEnvironment
 * writes the base address, upgrade address, OAuth client id and secret, and logs-upload folder id
 * into Globals and Constants. Those globals reflect an environment only after SetEnvironment has
 * run. GetLastSelectedEnv reads a stored tag from the registry and maps it through
 * GetEnvironmentFromString, returning null when nothing usable is stored.
 */
using MeldaRix.Sync.MigrationEngine;
using System;
using Onboard.Utils;
using Onboard.UI.Resources;

namespace Onboard.UI.Helpers
{

    public static class EnvironmentManager
    {
        /// <summary>
        /// Use these values of the global configration,when URL are not coming from API
        /// </summary>

        public static Environment? SelectedEnvironment { get; private set; }

        public const String MeldaRixBaseLiveUrl = "meldarix.com";
        public const String MeldaRixBaseStageUrl = "meldarixstaging.com";
        public const String MeldaRixBaseTestUrl = "meldarixtest.com";

        /// <summary>
        /// Test and Stage both use the internal folder id, and Live uses its own.
        /// </summary>
        public const String LogsUploadSharedFolderIdInternal = "YOUR_INTERNAL_LOGS_FOLDER_ID";
        public const String LogsUploadSharedFolderIdLive = "YOUR_LIVE_LOGS_FOLDER_ID";

        /// <summary>
        /// The three upgrade constants hold the same address, so the upgrade location does not
        /// change with the environment.
        /// </summary>
        public const String UpgradeUrlLive = "https://dl.meldarix.com/SFMT";
        public const String UpgradeUrlStage = "https://dl.meldarix.com/SFMT";
        public const String UpgradeUrlTest = "https://dl.meldarix.com/SFMT";

        public static void SetEnvironment(Environment environment)
        {
            SelectedEnvironment = environment;
            // Test and Stage set identical values except for the base address.
            switch (environment)
            {
                case Environment.Test:
                    Globals.MeldaRixBaseUrl = MeldaRixBaseTestUrl;
                    Globals.UpgradeUrl = UpgradeUrlTest;
                    Constants.OAuthClientId = "YOUR_INTERNAL_OAUTH_CLIENT_ID";
                    Constants.OAuthClientSecret = "YOUR_INTERNAL_OAUTH_CLIENT_SECRET";
                    Globals.LogsUploadSharedFolderId = LogsUploadSharedFolderIdInternal;
                    break;
                case Environment.Stage:
                    Globals.MeldaRixBaseUrl = MeldaRixBaseStageUrl;
                    Globals.UpgradeUrl = UpgradeUrlStage;
                    Constants.OAuthClientId = "YOUR_INTERNAL_OAUTH_CLIENT_ID";
                    Constants.OAuthClientSecret = "YOUR_INTERNAL_OAUTH_CLIENT_SECRET";
                    Globals.LogsUploadSharedFolderId = LogsUploadSharedFolderIdInternal;
                    break;

                case Environment.Live:
                // Live and any other enum value share this branch. An unrecognised value therefore
                // gets live settings, while SelectedEnvironment still records the value that was
                // passed.
                default:
                    Globals.MeldaRixBaseUrl = MeldaRixBaseLiveUrl;
                    Globals.UpgradeUrl = UpgradeUrlLive;
                    Constants.OAuthClientId = "YOUR_LIVE_OAUTH_CLIENT_ID";
                    Constants.OAuthClientSecret = "YOUR_LIVE_OAUTH_CLIENT_SECRET";
                    Globals.LogsUploadSharedFolderId = LogsUploadSharedFolderIdLive;
                    break;
            }
        }

        /// <summary>
        /// Gets environment from the text-tag
        /// </summary>
        /// <param name="envTag">Environment tag</param>
        /// <returns>Enviroment</returns>
        public static Environment GetEnvironmentFromString(string envTag)
        {
            // The match ignores case, so "LIVE" or "Stage" work. Surrounding spaces are not
            // trimmed, so " live" throws, and a null tag fails at ToLower.
            if(envTag.ToLower().Equals("test"))
            {
                return Environment.Test;
            }
            else if(envTag.ToLower().Equals("stage"))
            {
                return Environment.Stage;
            }
            else if(envTag.ToLower().Equals("live"))
            {
                return Environment.Live;
            }
            else
            {
                throw new System.ArgumentException("Invalid environment tag passed");
            }
        }

        /// <summary>
        /// Gets the last selected enironment
        /// </summary>
        /// <returns>last selected env if found else null</returns>
        public static Environment? GetLastSelectedEnv()
        {
            string lastSelectedEnv = string.Empty;

            try
            {
                // A failed registry read is only logged, and the method then carries on to the
                // blank check below.
                RegistryHelper.GetValue(RegistryNames.LAST_SELECTED_ENV, out lastSelectedEnv);
            }
            catch (Exception ex)
            {
                Logger.WriteAppLog(
                    "Could not get LAST_SELECTED_ENV value from Registry. " + "Exception: " + ex.Message);
            }

            // A blank or whitespace value gives null instead of an exception. A non-blank value
            // that is not a known tag still throws, because the GetEnvironmentFromString call sits
            // outside the try.
            if (string.IsNullOrWhiteSpace(lastSelectedEnv))
            {
                 return null; 
            }

            return GetEnvironmentFromString(lastSelectedEnv);
        }
    }
}
