namespace Onboard.UI.FeatureFlags.Interfaces
{
    /// <summary>
    /// Represents a <see cref="IFeatureFlagProvider"/> that supports locally caching flags
    /// </summary>
    public interface IFeatureFlagCachingProvider
    {
        /// <summary>
        /// Clears the locally cached values
        /// </summary>
        void ClearCache();
    }
}
