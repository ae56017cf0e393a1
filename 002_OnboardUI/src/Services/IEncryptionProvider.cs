/*
 * Protects and unprotects settings by key, either as raw bytes or as typed values.
 */
namespace Onboard.UI.Services
{
    public interface IEncryptionProvider
    {
        byte[] UnprotectSettings(string key);

        T UnprotectSettings<T>(string key);

        void ProtectSettings(string key, byte[] bytes);

        void ProtectSettings<T>(string key, T value);
    }
}
