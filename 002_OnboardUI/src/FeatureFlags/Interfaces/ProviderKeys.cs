/*
 * String keys that name the feature flag providers, one key per source.
 */
namespace Onboard.UI.FeatureFlags.Interfaces
{
    public static class ProviderKeys
    {
        public const string LaunchDarklyProviderKey = "launchDarkly";
        public const string LocalConfigProviderKey = "localConfig";
    }
}
