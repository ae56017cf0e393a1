/*
 * Reads a typed value from serialization data. It returns the caller's default when the info is
 * null or when the lookup or cast throws, and only the throwing case is logged.
 */
using System;
using System.Runtime.Serialization;

namespace MeldaRix.Sync.MigrationEngine.Extensions
{
    public static class SerializationInfoExtensions
    {
        public static T GetValue<T>(this SerializationInfo info, string name, T defaultValue = default(T))
        {
            if (info == null)
                return defaultValue;

            try
            {
                return (T)info.GetValue(name, typeof(T));
            }
            catch (Exception e)
            {
                Logger.WriteAppLog($"Error: failed to deserialize value {name} as {typeof(T)}; returning {defaultValue}: {e}");
                return defaultValue;
            }
        }
    }
}
