using Microsoft.Win32;

namespace Onboard.Utils
{
    /// <summary>
    /// Reads and writes the program's values under HKEY_CURRENT_USER\Software\MeldaRix\MeldaRix Migration Tool.
    /// </summary>
    public static class RegistryHelper
    {
        private const string KeyPath = @"Software\MeldaRix\MeldaRix Migration Tool";

        /// <summary>
        /// Gets a value as a string, blank when the key or the value is absent.
        /// </summary>
        public static void GetValue(string name, out string value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                value = key?.GetValue(name)?.ToString() ?? string.Empty;
            }
        }

        public static void SetValue(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}
