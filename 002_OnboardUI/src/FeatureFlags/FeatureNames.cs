namespace Onboard.UI.FeatureFlags
{
    /// <summary>
    /// This class constains the names of all the feature flags that are supported
    /// </summary>
    public static class FeatureNames
    {
        /// <summary>
        /// String-valued feature flag that determines what percentage of Pendo events are sent
        /// </summary>
        public const string PendoSamplingPercentage = FlagKeys.PendoSamplingPercentage;
    }

    /// <summary>
    /// This class constains the keys for all the feature flags that are supported
    /// </summary>
    public static class FlagKeys
    {
        /// <summary>
        /// String-valued feature flag that determines what percentage of Pendo events are sent
        /// </summary>
        public const string PendoSamplingPercentage = "pendo-sampling-percentage";
    }
}
