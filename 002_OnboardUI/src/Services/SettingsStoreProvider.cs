/*
 * Gives the current user's settings as a key/value store, held in memory and saved encrypted under
 * one fixed key through IEncryptionProvider. Each GetCurrentUserSettingsStore call builds a new
 * store that reads the saved settings once. Changes stay in that instance until Save, and two
 * stores do not see each other's unsaved changes.
 */
using Onboard.UI.ViewModels;
using System;
using System.Collections.Generic;
using Unity;

namespace Onboard.UI.Services
{
    public static class SettingsStoreProvider
    {
        /// <summary>
        /// The current user's settings as last saved, kept encrypted by the registered IEncryptionProvider.
        /// </summary>
        public static ISettingsStore GetCurrentUserSettingsStore()
        {
            // The encryption provider is resolved from the shared Unity container, so one must be
            // registered before this call.
            return new SettingsStore(UnityContainerProvider.Current.UnityContainer.Resolve<IEncryptionProvider>());
        }

        private class SettingsStore : ISettingsStore
        {
            private const string SettingsKey = "UserSettings";
            private readonly IEncryptionProvider _encryptionProvider;
            private readonly StoredSettings _settings;

            public SettingsStore(IEncryptionProvider encryptionProvider)
            {
                _encryptionProvider = encryptionProvider;
                // When nothing has been saved yet, the provider gives null and the store starts
                // from empty settings with the default DataVersion.
                _settings = encryptionProvider.UnprotectSettings<StoredSettings>(SettingsKey) ?? new StoredSettings();
            }

            public object this[string key]
            {
                get
                {
                    object value;
                    // A missing key gives null instead of throwing, and the setter adds a new key
                    // or overwrites an existing one.
                    return _settings.Values.TryGetValue(key, out value) ? value : null;
                }
                set { _settings.Values[key] = value; }
            }

            public IEnumerable<string> Keys => _settings.Values.Keys;

            public DataVersion DataVersion => _settings.DataVersion;

            public bool TryGetValue<T>(string key, out T value)
            {
                object stored;
                // Found only when the key exists and its value is a T. For example, a stored int
                // requested as string gives false with value null, and a stored null also counts
                // as not found.
                bool found = _settings.Values.TryGetValue(key, out stored) && stored is T;
                value = found ? (T)stored : default(T);
                return found;
            }

            public void Add<T>(string key, T value)
            {
                // Unlike the indexer, Dictionary.Add throws an ArgumentException when the key is
                // already present.
                _settings.Values.Add(key, value);
            }

            public bool Remove(string key)
            {
                return _settings.Values.Remove(key);
            }

            /// <summary>
            /// Stores the settings in the current data format.
            /// </summary>
            public void Save()
            {
                // The version is stamped on every save, whatever version was read.
                _settings.DataVersion = DataVersion.Version3_4;
                _encryptionProvider.ProtectSettings(SettingsKey, _settings);
            }
        }

        /// <summary>
        /// Marked Serializable so that BinaryFormatter can write it through the encryption
        /// provider. Every value put into Values must be serializable too, or Save throws.
        /// </summary>
        [Serializable]
        private class StoredSettings
        {
            public DataVersion DataVersion;
            public Dictionary<string, object> Values = new Dictionary<string, object>();
        }
    }
}
