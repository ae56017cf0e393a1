/*
 * Saves settings per key as one file, named after the key, in the app data folder, encrypted with
 * Windows DPAPI in the current-user scope. The generic overloads layer BinaryFormatter
 * serialization over the byte[] ones: writing serializes and then protects, and reading unprotects
 * and then deserializes.
 */
using Onboard.Utils;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace Onboard.UI.Services
{
    /// <summary>
    /// Keeps each key's settings in a file of the app data folder, encrypted with DPAPI for the current user.
    /// Protecting null removes the key.
    /// </summary>
    public class EncryptionProvider : IEncryptionProvider
    {
        public byte[] UnprotectSettings(string key)
        {
            string path = PathOf(key);
            // A missing file gives null. Bytes that DPAPI cannot decrypt for this user make
            // Unprotect throw a CryptographicException, which is not caught here.
            return File.Exists(path) ? ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser) : null;
        }

        public T UnprotectSettings<T>(string key)
        {
            byte[] bytes = UnprotectSettings(key);
            if (bytes == null)
            {
                // No stored bytes gives default(T), which is null for reference types.
                return default(T);
            }
            using (var stream = new MemoryStream(bytes))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        public void ProtectSettings(string key, byte[] bytes)
        {
            string path = PathOf(key);
            if (bytes == null)
            {
                // File.Delete does not throw for an absent file, so removing a key that was never
                // stored is not an error.
                File.Delete(path);
                return;
            }
            File.WriteAllBytes(path, ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
        }

        public void ProtectSettings<T>(string key, T value)
        {
            if (value == null)
            {
                // A null value takes the byte[] path and deletes the file instead of serializing
                // null.
                ProtectSettings(key, null);
                return;
            }
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                ProtectSettings(key, stream.ToArray());
            }
        }

        private static string PathOf(string key)
        {
            // Example: the key "OAuthToken" maps to OAuthToken.dat in the app data folder. The key
            // is used unchanged, so it must be a valid file name.
            return Path.Combine(GlobalInfo.ApplicationDataFolder, key + ".dat");
        }
    }
}
