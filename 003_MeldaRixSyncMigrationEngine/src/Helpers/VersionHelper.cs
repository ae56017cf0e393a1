/*
 * Returns, as strings, the operating system version from Environment.OSVersion and the version
 * number of the assembly containing this code.
 */
using System;
using System.Reflection;

namespace MeldaRix.Sync.MigrationEngine.Helpers
{
    public static class VersionHelper
    {

        public static string GetWindowsVersionString()
        {
            return Environment.OSVersion.ToString();
        }

        public static string GetAppVersionString()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

    }
}
