// Stand-in for the feature-flag service's client (not served here): the program sends the service no user context,
// so each update is done at once. Compiled into the UI project, whose interface it implements.
using System;
using System.Threading.Tasks;
using Onboard.UI.FeatureFlags.Interfaces;

namespace Onboard.UI.FeatureFlags
{
    public class LaunchDarklyContextUpdaterStub : ILaunchDarklyContextUpdater
    {
        public Task UpdateContextAsync(TimeSpan? timeout = default(TimeSpan?))
        {
            return Task.FromResult(0);
        }

        public void UpdateContext(TimeSpan? timeout = default(TimeSpan?))
        {
        }
    }
}
