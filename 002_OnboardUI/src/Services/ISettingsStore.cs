/*
 * Key-value settings with an indexer, typed TryGetValue and Add, Remove, an explicit Save, and a
 * DataVersion for the stored format.
 */
using System.Collections.Generic;

namespace Onboard.UI.Services
{
    public interface ISettingsStore
    {
        object this[string key] { get; set; }

        IEnumerable<string> Keys { get; }

        bool TryGetValue<T>(string key, out T value);

        void Add<T>(string key, T value);

        bool Remove(string key);

        void Save();

        DataVersion DataVersion { get; }
    }
}
