namespace Onboard.UI.FeatureFlags
{
    /// <summary>
    /// Local configuration values that are used in place of remote feature flags.
    /// </summary>
    public interface ILocalConfig
    {
        /// <summary>
        /// Has a local value set for the given feature flag
        /// </summary>
        /// <param name="featureName">The name of the feature flag to check. Should be a value from <see cref="FeatureNames"/></param>
        /// <returns><b>true</b> if there is a local value for the flag. <b>false</b> otherwise</returns>
        bool IsNumericDefined(string featureName);
    }
}
