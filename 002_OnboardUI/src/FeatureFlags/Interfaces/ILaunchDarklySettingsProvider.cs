using System;

namespace Onboard.UI.FeatureFlags.Interfaces
{
    /// <summary>
    /// Represents a class that provides information required to configure Launch Darkly
    /// </summary>
    public interface ILaunchDarklySettingsProvider
    {
        /// <summary>
        /// The key associated with the mobile SDK configuration for the environment
        /// </summary>
        string MobileSdkKey { get; }

        /// <summary>
        /// How long to wait for Launch Darkly to initialize before giving up
        /// </summary>
        TimeSpan Timeout { get; }
    }
}
