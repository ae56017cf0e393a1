using MeldaRix.Sync.MigrationEngine;
using Onboard.Utils;
using System;
using System.IO;

namespace Onboard.UI.Services
{
    /// <summary>
    /// The sign-in web view's data (cookies, cache), kept in the app data folder.
    /// </summary>
    public class WebView2Service
    {
        public string UserDataFolder
        {
            get { return Path.Combine(GlobalInfo.ApplicationDataFolder, "WebView2"); }
        }

        /// <summary>
        /// Removes the web view's data, so each start signs in afresh; data still in use is left and logged.
        /// </summary>
        public void ClearData()
        {
            try
            {
                if (Directory.Exists(UserDataFolder))
                {
                    FileFolderHelper.DeleteDirectory(UserDataFolder);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Logger.WriteAppLog("[WebView2Service] could not clear the web view data: {0}", ex.Message);
            }
        }
    }
}
