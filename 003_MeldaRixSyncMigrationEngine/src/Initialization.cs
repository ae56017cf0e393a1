/*
 * Sets process-wide HTTP defaults: up to 100 concurrent connections per host, with Expect:
 * 100-continue enabled.
 */
using System.Net;
using Microsoft.Win32;

namespace MeldaRix.Sync.MigrationEngine
{
    public static class Initialization
    {
        public static void InitializeNetworkSettings()
        {
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.Expect100Continue = true;
        }
    }
}
